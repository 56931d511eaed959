/*
 * Rewrites the date and date-time range filters of a server query in place, so values the user
 * typed in the client culture become text in a target culture and output pattern. Each entry point
 * first collects the query's range fields whose "Type" attribute is "Date" or "DateTime". It then
 * splits each field value on commas, converts every piece through ParseFilterString and
 * ParseDateTime, and joins the pieces back with ",". Convert can also replace a named date
 * interval code with its from/to dates. Convert_generic handles a leading not character instead
 * and widens date-only date-time values to the end of the day.
 */
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using static RalsaZo.Atlas.Common.PCL.AxConstants;
using RalsaZo.Atlas.Common.PCL.Query;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace RalsaZo.Atlas.CommonClient
{
    public static class RangeDateConverter
    {
        /// <summary>
        /// Shared by all calls and built once in the static constructor. It recognises the two
        /// range shapes: "From..To", where either side may be empty, and a single "&gt;" or "&lt;"
        /// sign followed by a date. Any other text does not match and is treated as a single date.
        /// </summary>
        private static readonly Regex _regex;

        static RangeDateConverter()
        {
            _regex = new Regex("^(?<FromTo>(?<From>.*?)\\.\\.(?<To>.*?))$|^(?<Sign>[><])(?<Date>.+)$", RegexOptions.Compiled);
        }

        /// <summary>
        /// Does nothing unless dataAreaIdDefault is non-null and has an entry in dateIntervals;
        /// that entry is the result set searched for interval codes. Date fields are formatted with
        /// shortDatePattern and are not shifted in time. DateTime pieces that contain a space use
        /// dateTimePattern and are converted to UTC; those without a space are handled like dates.
        /// </summary>
        public static void Convert(IServerQuery query, Dictionary<string, IQueryResult> dateIntervals, string shortDatePattern, string dateTimePattern, CultureInfo clientCulture, string dataAreaIdDefault, CultureInfo targetCulture)
        {
            List<FieldString> dateTimeFields = new List<FieldString>();
            List<FieldString> dateFields = new List<FieldString>();
            // Only fields with a non-empty "Type" of exactly "Date" or "DateTime" (case-sensitive)
            // are changed; all other range fields keep their value.
            foreach (FieldString rangeField in query.DataSourcesList.SelectMany(ds => ds.RangeFields.Values).Cast<FieldString>())
            {
                string type;
                if (rangeField.Attributes.TryGetValue("Type", out type))
                {
                    if (!string.IsNullOrEmpty(type))
                    {
                        if (type.Equals("Date"))
                        {
                            dateFields.Add(rangeField);
                        }
                        else if (type.Equals("DateTime"))
                        {
                            dateTimeFields.Add(rangeField);
                        }
                    }
                }
            }

            IQueryResult dateInterval;
            if (dataAreaIdDefault != null && dateIntervals.TryGetValue(dataAreaIdDefault, out dateInterval))
            {
                foreach (FieldString dateField in dateFields)
                {
                    // A null value becomes one empty piece. Pieces are trimmed before they are
                    // rejoined with a bare ",", so "a, b" comes back as "a,b".
                    string[] ranges = (dateField.Value as string ?? string.Empty).Split(',');
                    List<string> convertedRanges = new List<string>();
                    foreach (string s in ranges)
                    {
                        string currentRange = s.Trim();
                        // CheckIsDateInterval leaves the reader on the matching row, and
                        // ExpandDateInterval reads the from and to dates from that same row, so
                        // these two calls must stay paired in this order.
                        if (CheckIsDateInterval(currentRange, dateInterval))
                        {
                            convertedRanges.Add(ExpandDateInterval(dateInterval, shortDatePattern, targetCulture));
                        }
                        else
                        {
                            convertedRanges.Add(ParseFilterString(currentRange, clientCulture, targetCulture, shortDatePattern, false));
                        }
                    }
                    dateField.Value = string.Join(",", convertedRanges);
                }
                // DateTime fields follow the same steps, but a space in a piece is taken to mean
                // it carries a time, which selects the date-time pattern and the UTC conversion.
                foreach (FieldString dateField in dateTimeFields)
                {
                    string[] ranges = (dateField.Value as string ?? string.Empty).Split(',');
                    List<string> convertedRanges = new List<string>();
                    foreach (string s in ranges)
                    {
                        string currentRange = s.Trim();
                        if (CheckIsDateInterval(currentRange, dateInterval))
                        {
                            convertedRanges.Add(ExpandDateInterval(dateInterval, shortDatePattern, targetCulture));
                        }
                        else if (IsContainTime(currentRange))
                        {
                            convertedRanges.Add(ParseFilterString(currentRange, clientCulture, targetCulture, dateTimePattern, true));
                        }
                        else
                        {
                            convertedRanges.Add(ParseFilterString(currentRange, clientCulture, targetCulture, shortDatePattern, false));
                        }
                    }
                    dateField.Value = string.Join(",", convertedRanges);
                }
            }
        }

        /// <summary>
        /// Needs no interval table. Fields whose value is one of AtlasCommon.EmptyStringFilters are
        /// skipped, and a leading AtlasCommon.NotCharacter on a piece is removed before parsing and
        /// put back in front of the result.
        /// </summary>
        public static void Convert_generic(IServerQuery query, string shortDatePattern, string dateTimePattern, CultureInfo clientCulture, string dataAreaIdDefault, CultureInfo targetCulture)
        {
            List<FieldString> dateTimeFields = new List<FieldString>();
            List<FieldString> dateFields = new List<FieldString>();
            foreach (FieldString rangeField in query.DataSourcesList.SelectMany(ds => ds.RangeFields.Values).Cast<FieldString>())
            {
                string type;
                if (rangeField.Attributes.TryGetValue("Type", out type))
                {
                    if (!string.IsNullOrEmpty(type))
                    {
                        if (type.Equals("Date"))
                        {
                            dateFields.Add(rangeField);
                        }
                        else if (type.Equals("DateTime"))
                        {
                            dateTimeFields.Add(rangeField);
                        }
                    }
                }
            }

            foreach (FieldString dateField in dateFields.Where(f => !AtlasCommon.EmptyStringFilters.Contains(f.Value)))
            {
                string[] ranges = (dateField.Value as string ?? string.Empty).Split(',');
                List<string> convertedRanges = new List<string>();
                foreach (string s in ranges)
                {
                    string currentRange = s.Trim();
                    bool notOperator = false;
                    // The not character must be removed before parsing because a match is anchored
                    // at the start: "!>x" would fit neither range shape and would fail to parse as
                    // a date.
                    if (currentRange.StartsWith(AtlasCommon.NotCharacter))
                    {
                        notOperator = true;
                        currentRange = currentRange.Substring(1);
                    }
                    convertedRanges.Add(ParseFilterString(currentRange, clientCulture, targetCulture, shortDatePattern, false, notOperator));
                }
                dateField.Value = string.Join(",", convertedRanges);
            }
            foreach (FieldString dateField in dateTimeFields.Where(f => !AtlasCommon.EmptyStringFilters.Contains(f.Value)))
            {
                string[] ranges = (dateField.Value as string ?? string.Empty).Split(',');
                List<string> convertedRanges = new List<string>();
                foreach (string s in ranges)
                {
                    string currentRange = s.Trim();
                    bool notOperator = false;
                    if (currentRange.StartsWith(AtlasCommon.NotCharacter))
                    {
                        notOperator = true;
                        currentRange = currentRange.Substring(1);
                    }
                    // A date-only DateTime value is widened to cover the whole day. For example,
                    // "5/3/2020" becomes "5/3/2020..5/3/2020 23:59" in the client culture before
                    // parsing.
                    if (!IsContainTime(currentRange))
                    {
                        currentRange = ProcessDateTimeString(currentRange, clientCulture);
                    }
                    // Unlike Convert, every DateTime piece here goes through dateTimePattern and
                    // the UTC conversion, including the date-only values widened above.
                    convertedRanges.Add(ParseFilterString(currentRange, clientCulture, targetCulture, dateTimePattern, true, notOperator));
                }
                dateField.Value = string.Join(",", convertedRanges);
            }

        }
        /// <summary>
        /// Returns the input unchanged when it is neither a plain value nor a range with an upper
        /// bound. For example, "&gt;x" and "x.." are left as they are. Only the upper bound is
        /// moved to the end of its day, and the lower bound is kept as typed.
        /// </summary>
        private static string ProcessDateTimeString(string dateString, CultureInfo clientCulture)
        {
            string newDateString = dateString;
            // The alternatives are tried in order, so "a..b" is taken as INC before EX can match
            // it. EX matches any text without "*" or "?", which is why plain dates land there.
            Regex r = new Regex(@"^(?<NOT>!)?(?:(?<INC>(?<MIN>.+)?\.\.(?<MAX>.+)?)|(?:\>(?<GT>.*))|(?:\<(?<LT>.*))|(?<EX>[^*?]*)|(?<STAR>\*)|(?<LIKE>.*))$");
            Match match = r.Match(dateString);

            if (match.Groups["EX"].Success)
            {
                newDateString = dateString + ".." + ToEndofDateTimeString(dateString, clientCulture);
            }
            else if (match.Groups["INC"].Success)
            {
                var gMin=match.Groups["MIN"];
                var gMax = match.Groups["MAX"];
                string[] datestr = dateString.Split(new string[] { ".." },StringSplitOptions.None);
                // With only an upper bound, datestr[0] is empty, so "..5/3/2020" becomes
                // "..5/3/2020 23:59" (shown in a culture that formats dates that way).
                if (gMin.Success && gMax.Success)
                {
                    newDateString = datestr[0] + ".." + ToEndofDateTimeString(datestr[1], clientCulture);
                }
                else if (gMax.Success && (!gMin.Success))
                {
                    newDateString = datestr[0] + ".." + ToEndofDateTimeString(datestr[1], clientCulture);
                }
            }

            return newDateString;
        }

        /// <summary>
        /// Parses and formats in the client culture, the one the whole range is parsed in later.
        /// Seconds are dropped by the short time format. Text that does not parse is returned
        /// unchanged.
        /// </summary>
        private static string ToEndofDateTimeString(string dateString, CultureInfo clientCulture)
        {
            string newDateString;
            DateTime dt;
            if(DateTime.TryParse(dateString, clientCulture, DateTimeStyles.None, out dt)){
                dt = new DateTime(dt.Year, dt.Month, dt.Day,23,59,59);
                newDateString = dt.ToString("d", clientCulture) + " " + dt.ToString("t", clientCulture);
            }
            else
            {
                newDateString = dateString;
            }

            return newDateString;
        }

        /// <summary>
        /// Rewinds the reader and scans every row, comparing the code column to the piece without
        /// regard to case. It returns on the first match with the reader still on that row. An
        /// empty result set gives false.
        /// </summary>
        private static bool CheckIsDateInterval(string dateIntervalCode, IQueryResult dateInterval)
        {
            dateInterval.InitReader();
            while (dateInterval.Read())
            {
                if (dateInterval.GetStringValue(AxDateInterval.CODE_FIELD_KEY,
                                                Thread.CurrentThread.CurrentCulture,
                                                "")
                                .Equals(dateIntervalCode, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A space is the only sign of a time part, so "5/3/2020 10:00" counts as containing a time
        /// and "5/3/2020" does not.
        /// </summary>
        private static bool IsContainTime(string str)
        {
            return str.Contains(" ");
        }

        /// <summary>
        /// For example, "&gt;05032020" matches the Sign shape, so only "05032020" is parsed and
        /// "&gt;" is kept in front. For "..5/3/2020", From is empty, so it fails to parse and stays
        /// empty, giving ".." plus the converted upper bound.
        /// </summary>
        private static string ParseFilterString(string filterValue, CultureInfo clientCulture, CultureInfo targetCulture, string outputDatePattern, bool isConvertToUtc, bool negate = false)
        {
            string convertedValue = filterValue;
            Match match = _regex.Match(convertedValue);
            if (match.Success)
            {
                if (match.Groups["FromTo"].Success)
                {
                    string fromDateString = ParseDateTime(match.Groups["From"].Value, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
                    string toDateString = ParseDateTime(match.Groups["To"].Value, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
                    convertedValue = fromDateString + ".." + toDateString;
                }
                else if (match.Groups["Sign"].Success)
                {
                    convertedValue = match.Groups["Sign"].Value + ParseDateTime(match.Groups["Date"].Value, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
                }
                else
                {
                    // should not happen
                    AtlasEventLog.Write("RangeDateConverter.ParseFilterString(): Regex match, but group missing for '"+convertedValue+"'");
                    convertedValue = ParseDateTime(convertedValue, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
                }
            }
            else
            {
                convertedValue = ParseDateTime(convertedValue, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
            }

            // The not character is added back only here, after conversion, so it never reaches
            // DateTime parsing.
            return negate ? AtlasCommon.NotCharacter + convertedValue : convertedValue;
        }

        /// <summary>
        /// Parses in the client culture and formats with outputPattern in the target culture. Text
        /// that does not parse, including an empty side of a range, is returned as it came in.
        /// </summary>
        private static string ParseDateTime(string p, CultureInfo clientCulture, CultureInfo targetCulture, string outputPattern, Boolean isConvertToUtc)
        {
            int onlyDigits;
            if (Int32.TryParse(p, out onlyDigits))
            {
                // Six or eight digits get slashes after the second and fourth digits before
                // parsing. "05032020" becomes "0503/2020" and then "05/03/2020", and "050320"
                // becomes "05/03/20". The client culture then decides which part is the day and
                // which is the month.
                if (p.Length == 6 || p.Length==8)
                {
                    p = p.Insert(4, "/").Insert(2, "/");
                }
            }
            DateTime date;
            if (DateTime.TryParse(p, clientCulture, DateTimeStyles.None, out date))
            {
                // The parsed time is taken as local to the machine running this code, then shifted
                // to UTC. The shift can change the date, so "5/3/2020 00:30" can come out on the
                // previous day.
                if (isConvertToUtc)
                {
                    date = DateTime.SpecifyKind(date, DateTimeKind.Local);
                    date = date.ToUniversalTime();
                }
                p = date.ToString(outputPattern, targetCulture);
            }

            return p;
        }

        /// <summary>
        /// Reads the row the reader was left on. A null from or to date leaves that side empty, so
        /// the result can be open at one end. Both dates use shortDatePattern with no time,
        /// including for DateTime fields.
        /// </summary>
        private static string ExpandDateInterval(IQueryResult dateIntervals, string shortDatePattern, CultureInfo targetCulture)
        {
            string to = string.Empty;
            object toDateIntervalObj = dateIntervals.GetValue(AxDateInterval.TO_DATE_KEY);
            if (toDateIntervalObj != null)
            {
                to = ((DateTime)toDateIntervalObj).ToString(shortDatePattern, targetCulture);
            }

            string from = string.Empty;
            object fromDateIntervalObj = dateIntervals.GetValue(AxDateInterval.FROM_DATE_KEY);
            if (fromDateIntervalObj != null)
            {
                from = ((DateTime)fromDateIntervalObj).ToString(shortDatePattern, targetCulture);
            }

            return string.Format("{0}{1}{2}", from, AtlasCommon.RangeSeparator, to);
        }
    }
}
