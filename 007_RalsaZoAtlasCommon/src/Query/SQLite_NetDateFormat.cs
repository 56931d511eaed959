/*
 * Adds a scalar SQLite function, datefmt(format, localFlag, text), which parses the date text with
 * Convert.ToDateTime and formats it with a .NET format string. A flag of 1 selects local time.
 */
using System;
using System.Data.SQLite;

namespace RalsaZo.Atlas.Common.Query
{
    [SQLiteFunction(Name = NAME, FuncType = FunctionType.Scalar)]
    public class SQLite_NetDateFormat : SQLiteFunction
    {
        public const string NAME = "datefmt";
        public override object Invoke(object[] args)
        {
            var formatSpecifier = args[0].ToString();
            var useLocalTime = Convert.ToInt32(args[1]) == 1;
            var dt = (string)args[2];
            var parsed = Convert.ToDateTime(dt);
            // Text ending in Z is already converted to local time by Convert.ToDateTime, so it is
            // marked Local. Any other text is treated as UTC.
            if (dt.EndsWith("Z", StringComparison.CurrentCultureIgnoreCase))
            {
                var local = DateTime.SpecifyKind(parsed, DateTimeKind.Local);
                return useLocalTime
                    ? local.ToString(formatSpecifier)
                    : local.ToUniversalTime().ToString(formatSpecifier);
            }

            var utc = DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
            return useLocalTime
                ? utc.ToLocalTime().ToString(formatSpecifier)
                : utc.ToString(formatSpecifier);
        }
    }
}
