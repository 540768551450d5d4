/*
 * Extension helpers that turn dates and booleans into the text written to XML attributes and cell
 * data. Booleans become "1" or "0".
 */
using System;
using System.Globalization;
using System.Text;

namespace ExcelExportLib
{
    public static class Utils
    {
        /// <summary>
        /// Formats a date as yyyy-MM-ddTHH:mm:ss, in 24-hour time whatever the current culture.
        /// </summary>
        public static string GetExcelDate(this DateTime date)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(date.Year);
            sb.Append("-");
            sb.Append(date.Month.ToString("00"));
            sb.Append("-");
            sb.Append(date.Day.ToString("00"));
            sb.Append("T");
            // The invariant culture keeps ':' literal; in a custom format ':' stands for the
            // culture's time separator, so another culture could change it.
            string timeIndicator = date.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            sb.Append(timeIndicator);
            return sb.ToString();
        }

        public static string ToIntString(this bool value)
        {
            if (value)
            {
                return "1";
            }
            else
            {
                return "0";
            }
        }
        public static string ToIntString(this bool? value)
        {
            if ((bool)value)
            {
                return "1";
            }
            else
            {
                return "0";
            }
        }
    }
}
