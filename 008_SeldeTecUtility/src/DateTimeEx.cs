/*
 * Parses two feed date formats by matching a regex with named groups. Each parser converts its
 * groups, fills absent optional ones with defaults through Number, and reduces its zone to a
 * TimeSpan offset. Both then pass everything to Build, which moves the time to UTC by subtracting
 * the offset and returns local time. Build also converts out-of-range errors, so every rejection
 * surfaces as FormatException.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SeldeTec.Utility
{
    /// <summary>
    /// Parses the date formats found in feeds. Results are local times (DateTimeKind.Local);
    /// a date that names no zone is taken as UTC. Bad input throws FormatException.
    /// </summary>
    public static class DateTimeEx
    {
        /// <summary>
        /// Accepts an optional weekday word and comma, a 1–2 digit day, and a month name of which
        /// only the first three letters are captured; the rest of the name and a trailing dot are
        /// skipped. Then a 2 or 4 digit year, hour:minute with optional seconds, and a zone of
        /// letters or a signed four-digit number.
        /// </summary>
        private static readonly Regex _rfc822 = new Regex(
            @"^\s*(?:[A-Za-z]+\s*,?\s*)?(?<day>\d{1,2})\s+(?<month>[A-Za-z]{3})[A-Za-z]*\.?\s+(?<year>\d{4}|\d{2})\s+" +
            @"(?<hour>\d{1,2}):(?<minute>\d{2})(?::(?<second>\d{2}))?\s*(?<zone>[A-Za-z]+|[+-]\d{4})?\s*$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Year alone, year-month or a full date; the time is optional after T, t or a space, with
        /// optional seconds and a fraction after '.' or ','. The zone is Z, ±hh, ±hhmm or ±hh:mm.
        /// </summary>
        private static readonly Regex _iso8601 = new Regex(
            @"^\s*(?<year>\d{4})(?:-(?<month>\d{2})(?:-(?<day>\d{2}))?)?" +
            @"(?:[Tt ](?<hour>\d{2}):(?<minute>\d{2})(?::(?<second>\d{2})(?:[.,](?<fraction>\d+))?)?)?" +
            @"\s*(?<zone>[Zz]|[+-]\d{2}(?::?\d{2})?)?\s*$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly string[] _months =
            { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };

        /// <summary>
        /// Parses an RFC 822 / RFC 1123 date such as "Tue, 10 Jun 2003 04:00:00 GMT" or
        /// "10 Jun 03 04:00 -0500". A zone name that is not known counts as UTC (RFC 2822, 4.3).
        /// </summary>
        public static DateTime ParseRfc822(string value)
        {
            // Match.Empty never succeeds, so null is rejected with the same FormatException as
            // unparsable text.
            Match match = value == null ? Match.Empty : _rfc822.Match(value);
            if (!match.Success)
            {
                throw new FormatException("Not an RFC 822 date: " + value);
            }

            // IndexOf gives -1 for an unknown name, so month becomes 0; "Jun" gives index 5, so
            // month 6.
            int month = Array.IndexOf(_months, match.Groups["month"].Value.ToLowerInvariant()) + 1;
            if (month == 0)
            {
                throw new FormatException("Unknown month in RFC 822 date: " + value);
            }
            int year = Int32.Parse(match.Groups["year"].Value, CultureInfo.InvariantCulture);
            // Two-digit years pivot at 50: "03" becomes 2003 and "49" 2049, while "50" becomes
            // 1950 and "75" 1975.
            if (match.Groups["year"].Value.Length == 2)
            {
                year += year < 50 ? 2000 : 1900;
            }

            // With no zone the group value is empty, which reaches the default branch and yields a
            // zero offset, so the date counts as UTC.
            TimeSpan offset = Rfc822ZoneOffset(match.Groups["zone"].Value);
            return Build(value, year, month, Number(match, "day", 1), Number(match, "hour", 0),
                Number(match, "minute", 0), Number(match, "second", 0), 0, offset);
        }

        /// <summary>
        /// Parses an ISO 8601 (W3C-DTF) date such as "2003-12-13T18:30:02Z",
        /// "2003-12-13T18:30:02.25+01:00", "2003-12-13T18:30-05:00" or "2003-12-13".
        /// </summary>
        public static DateTime ParseIso8601(string value)
        {
            Match match = value == null ? Match.Empty : _iso8601.Match(value);
            if (!match.Success)
            {
                throw new FormatException("Not an ISO 8601 date: " + value);
            }

            long fractionTicks = 0;
            string fraction = match.Groups["fraction"].Value;
            if (fraction.Length > 0)
            {
                // The fraction is scaled to 7 digits, the count of 100 ns ticks in a second. "25"
                // pads to "2500000", which is 0.25 s; "123456789" is cut to "1234567".
                fractionTicks = Int64.Parse(fraction.PadRight(7, '0').Substring(0, 7), CultureInfo.InvariantCulture);
            }

            TimeSpan offset = TimeSpan.Zero;
            string zone = match.Groups["zone"].Value;
            // Length 1 means "Z" or "z", which keeps the zero offset. For "+01:00" the digits are
            // "0100", giving 1 h 0 min, and "-05" gives 5 h, then negated.
            if (zone.Length > 1)
            {
                string digits = zone.Substring(1).Replace(":", "");
                offset = new TimeSpan(Int32.Parse(digits.Substring(0, 2), CultureInfo.InvariantCulture),
                    digits.Length > 2 ? Int32.Parse(digits.Substring(2), CultureInfo.InvariantCulture) : 0, 0);
                if (zone[0] == '-')
                {
                    offset = offset.Negate();
                }
            }

            // The year group always matches, so its default is never used; "2003" alone becomes 1
            // January 2003 at midnight UTC.
            return Build(value, Number(match, "year", 1), Number(match, "month", 1), Number(match, "day", 1),
                Number(match, "hour", 0), Number(match, "minute", 0), Number(match, "second", 0), fractionTicks, offset);
        }

        private static int Number(Match match, string group, int missing)
        {
            Group g = match.Groups[group];
            return g.Success ? Int32.Parse(g.Value, CultureInfo.InvariantCulture) : missing;
        }

        /// <summary>
        /// Makes the local time of a date given in the zone at offset; out of range fields throw
        /// FormatException.
        /// </summary>
        private static DateTime Build(string value, int year, int month, int day, int hour, int minute, int second, long ticks, TimeSpan offset)
        {
            try
            {
                // Subtracting the offset turns the zone's time into UTC: 04:00 at -05:00 becomes
                // 09:00 UTC. A field such as 31 June or hour 25 makes the DateTime constructor
                // throw, and that error is rethrown below as FormatException.
                DateTime utc = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc).AddTicks(ticks) - offset;
                return utc.ToLocalTime();
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new FormatException("Date out of range: " + value, e);
            }
        }

        private static TimeSpan Rfc822ZoneOffset(string zone)
        {
            // "-0500" yields 5 h 0 min, which is then negated.
            if (zone.Length == 5 && (zone[0] == '+' || zone[0] == '-'))
            {
                TimeSpan offset = new TimeSpan(Int32.Parse(zone.Substring(1, 2), CultureInfo.InvariantCulture),
                    Int32.Parse(zone.Substring(3, 2), CultureInfo.InvariantCulture), 0);
                return zone[0] == '-' ? offset.Negate() : offset;
            }

            // Paired labels share one result, so EST and CDT both map to -5 h. GMT, UT and any
            // unlisted name fall to the default branch and get a zero offset.
            switch (zone.ToUpperInvariant())
            {
                case "EDT": return TimeSpan.FromHours(-4);
                case "EST":
                case "CDT": return TimeSpan.FromHours(-5);
                case "CST":
                case "MDT": return TimeSpan.FromHours(-6);
                case "MST":
                case "PDT": return TimeSpan.FromHours(-7);
                case "PST": return TimeSpan.FromHours(-8);
                default: return TimeSpan.Zero;
            }
        }
    }
}
