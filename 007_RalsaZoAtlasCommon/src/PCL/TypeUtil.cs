/*
 * Converts between field type names ("Real", "Integer", "Int64", "Int16", "Date", "DateTime",
 * "Time", "String") and .NET types, and supplies default values and type checks. RoundDate moves a
 * date to the start of its day, week, month, quarter or year. ComputeType gives the type a field
 * takes after aggregation or rounding. ExpandDateRoundingRange returns a delegate that turns a
 * rounded date back into the range it covers.
 */
using System;
using System.Globalization;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.AtlasType;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.PCL
{
    public static class TypeUtil
    {
        /// <summary>
        /// Matching is exact and case-sensitive; null or any unknown name gives typeof(string).
        /// "Date" and "DateTime" both map to DateTime.
        /// </summary>
        public static Type DataType(string type)
        {
            Type dataType = typeof(string);
            switch (type)
            {
                case "Real":
                    dataType = typeof(decimal);
                    break;
                case "Int64":
                    dataType = typeof(long);
                    break;
                case "Int16":
                    dataType = typeof(short);
                    break;
                case "Date":
                case "DateTime":
                    dataType = typeof(DateTime);
                    break;
                case "Time":
                    dataType = typeof(Time);
                    break;
                case "Integer":
                    dataType = typeof(int);
                    break;
                default:
                    dataType = typeof(string);
                    break;
            }

            return dataType;
        }

        /// <summary>
        /// Works in the opposite direction to the string overload, but the mapping does not reverse
        /// exactly. Double and decimal both become "Real", and DateTime always becomes "DateTime",
        /// so "Date" does not survive a round trip.
        /// </summary>
        public static string DataType(this Type type)
        {
            if (type == typeof(string))
            {
                return "String";
            }
            else if (type == typeof(double) || type == typeof(decimal))
            {
                return "Real";
            }
            else if (type == typeof(int))
            {
                return "Integer";
            }
            else if (type == typeof(long))
            {
                return "Int64";
            }
            else if (type == typeof(short))
            {
                return "Int16";
            }
            else if (type == typeof(DateTime))
            {
                return "DateTime";
            }
            else if (type == typeof(Time))
            {
                return "Time";
            }
            else
            {
                return "String";
            }
        }

        /// <summary>
        /// "Int16" and "Integer" both yield a boxed int 0, "Int64" yields a long 0 and "Real"
        /// yields decimal zero. Dates, times and unknown names yield null.
        /// </summary>
        public static object GetDefaultValue(string type)
        {
            switch (type)
            {
                case "Real":
                    return decimal.Zero;
                case "Int64":
                    return 0L;
                case "Int16":
                    return 0;
                case "Date":
                case "DateTime":
                    return null;
                case "Time":
                    return null;
                case "Integer":
                    return 0;
                default:
                    return null;
            }
        }

        /// <summary>
        /// DataRoundingType.None reaches the default case and throws, so callers must check for
        /// None first. Day, Month, Quarter and Year rebuild the date from its parts, which drops
        /// the time of day.
        /// </summary>
        public static DateTime RoundDate(DataRoundingType type, DateTime date)
        {
            switch (type)
            {
                case DataRoundingType.Day:
                    date = new DateTime(date.Year, date.Month, date.Day);
                    break;
                case DataRoundingType.Week:
                    var firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    // Steps back to the culture's first weekday; adding 7 before the modulo keeps
                    // the result non-negative, e.g. Wednesday with Monday first steps back (7+2)%7
                    // = 2 days. The time of day is dropped.
                    date = date.Date.AddDays(-((7 + (date.DayOfWeek - firstDayOfWeek)) % 7));
                    break;
                case DataRoundingType.Month:
                    date = new DateTime(date.Year, date.Month, 1);
                    break;
                case DataRoundingType.Quarter:
                    // Gives a zero-based quarter index. August is month 8, and (8 - 1) / 3 = 2, so
                    // the result is the first of month 1 + 2 * 3 = 7, July.
                    var quarter = ((date.Month - 1) / 3);
                	date = new DateTime(date.Year, 1 + quarter * 3, 1);
                    break;
                case DataRoundingType.Year:
                    date = new DateTime(date.Year, 1, 1);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unsupported data rounding: {0}", type));
            }

            return date;
        }

        public static bool IsNumeric(this string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return false;
            }

            return type.Equals("Real") || type.Equals("Integer") || type.Equals("Int64") || type.Equals("Int16");
        }

        public static bool IsDate(this string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return false;
            }

            return type.Equals("Date") || type.Equals("DateTime");
        }

        /// <summary>
        /// Count always yields "Integer", whatever the field type. Otherwise any rounding on a
        /// "Date" or "DateTime" field yields "Date", and every other case keeps fieldType. For
        /// example, Sum over "DateTime" with Month rounding gives "Date".
        /// </summary>
        public static string ComputeType(string fieldType, Aggregation aggregation, DataRoundingType dataRoundingType)
        {
            if (aggregation == Aggregation.Count)
            {
                return "Integer";
            }

            if (dataRoundingType != DataRoundingType.None)
            {
                if (IsDate(fieldType))
                {
                    return "Date";
                }
            }

            return fieldType;
        }

        /// <summary>
        /// Each delegate returns the start and end of the period that begins at the given date, or
        /// a one-element array for Day and None. Any other rounding value throws when the delegate
        /// is requested, before any date is passed.
        /// </summary>
        public static ExpandDateDelegate ExpandDateRoundingRange(DataRoundingType dateRounding)
        {
            switch (dateRounding)
            {
                case DataRoundingType.Week:
                {
                    return date =>
                               {
                                   var from = date;
                                   // The given date is taken as the start as it is, and the end
                                   // lies seven days later.
                                   var to = date.AddDays(7);
                                   return new[] { from, to };
                               };
                }
                case DataRoundingType.Month:
                {
                    return date =>
                               {
                                   var from = new DateTime(date.Year, date.Month, 1);
                                   // Gives the last day of the month by going one month on and
                                   // back one day, so February in a leap year ends on the 29th.
                                   var to = from.AddMonths(1).AddDays(-1);
                                   return new[] { from, to };
                               };
                }
                case DataRoundingType.Quarter:
                {
                    return date =>
                               {
                                   // The start is the first of the given date's own month, so an
                                   // August date gives the 1st of August through the 31st of
                                   // October.
                                   var from = new DateTime(date.Year, date.Month, 1);
                                   var to = from.AddMonths(3).AddDays(-1);
                                   return new[] { from, to };
                               };
                }
                case DataRoundingType.Year:
                {
                    return date =>
                               {
                                   var from = new DateTime(date.Year, 1, 1);
                                   var to = from.AddYears(1).AddDays(-1);
                                   return new[] { from, to, };
                               };
                }
                case DataRoundingType.Day:
                case DataRoundingType.None:
                {
                    return date => new[] { date };
                }
                default:
                {
                    throw new ArgumentOutOfRangeException(string.Format("Unsupported rounding type: {0}", dateRounding));
                }
            }
        }
    }
}
