/*
 * Builds one worksheet from comma-separated rows and saves it as a SpreadsheetML workbook at the
 * path in the first argument. Rows come either from a file named after --csv or from the remaining
 * arguments. The first non-blank row sets the column count and becomes bold header cells. Each
 * later field becomes a date, number or text cell, tried in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using ExcelExportLib;

namespace ExcelExample
{
    /// <summary>
    /// Writes a SpreadsheetML workbook from comma-separated rows (no quoting). The first row is
    /// the header; fields of the form yyyy-MM-dd become date cells, numbers become number cells.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            List<string> lines = new List<string>();
            // Exactly three arguments with --csv second read the file. --csv with any other count
            // of arguments falls through to the usage text, because the next branch excludes it.
            // Only an IOException from reading is reported, and it exits with 1.
            if (args.Length == 3 && args[1] == "--csv")
            {
                try
                {
                    lines.AddRange(File.ReadAllLines(args[2]));
                }
                catch (IOException e)
                {
                    Console.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
                    return 1;
                }
            }
            else if (args.Length >= 2 && args[1] != "--csv")
            {
                for (int i = 1; i < args.Length; i++) lines.Add(args[i]);
            }
            else
            {
                Console.Error.WriteLine("usage: ExcelExample <out.xml> \"Name,Added,Count\" \"Mono,2024-01-02,42\" ...");
                Console.Error.WriteLine("       ExcelExample <out.xml> --csv <rows.csv>");
                return 1;
            }

            // The cell text of dates and numbers follows the current culture; use the invariant one.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            ExcelCellStyle header = ExcelCellStyle.AddCellStyle("Header", "Default");
            header.fontBold = true;
            header.fontColor = Color.White;
            header.BacgroundColor = Color.FromArgb(0x1F, 0x4E, 0x79);
            header.BackgroundPattern = eBackgroundPattern.Solid;
            header.AddBorder(eBorderPosition.Bottom, eBorderStyle.Continuous, eBorderWeight.Medium, Color.Black);

            ExcelTable table = new ExcelTable("Sheet1");
            int rows = 0;
            foreach (string line in lines)
            {
                // Blank or whitespace-only lines are skipped and not counted, so the header is the
                // first line that has text.
                if (line.Trim().Length == 0) continue;
                string[] fields = line.Split(',');
                if (rows == 0)
                {
                    // Columns are added only once, one for each header field, each 100 wide.
                    foreach (string field in fields) table.AddColumn(false, 100);
                }
                ExcelRow row = table.AddRow();
                foreach (string field in fields)
                {
                    string text = field.Trim();
                    DateTime date;
                    double number;
                    if (rows == 0)
                    {
                        row.AddCell(text).cellStyle = "Header";
                    }
                    else if (DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        // Only the exact yyyy-MM-dd form counts as a date, and it is tested before
                        // numbers: "2024-01-02" becomes a date cell, "42" or "1e3" a number cell
                        // (1000, since NumberStyles.Float allows an exponent), and "Mono" a text
                        // cell.
                        row.AddCell(eDateType.Date, date);
                    }
                    else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        row.AddCell(number);
                    }
                    else
                    {
                        row.AddCell(text);
                    }
                }
                // The count includes the header row, so the printed total is the number of data
                // rows plus one.
                rows++;
            }

            ExcelWorkbook workbook = new ExcelWorkbook();
            workbook.tables.Add(table);
            string path = Path.GetFullPath(args[0]);
            workbook.Save(path);
            Console.WriteLine("Wrote " + rows + " rows to " + path);
            return 0;
        }
    }
}
