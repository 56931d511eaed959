using System;
using System.Data.SQLite;
using System.Globalization;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.Query
{
    /// <summary>
    /// Registered under the name "round", so it replaces SQLite's built-in round on connections
    /// where it is bound. It returns a value for the two-argument (mode, date) and (number, digits)
    /// forms and gives NULL otherwise.
    /// </summary>
    [SQLiteFunction(Name = NAME, FuncType = FunctionType.Scalar)]
    public class SQLite_Round : SQLiteFunction
    {
        public const string NAME = "round";

        public override object Invoke(object[] args)
        {
            if (args.Length == 2)
            {
                object dateRoundingMode = args[0];
                object dateValue = args[1];

                if (dateRoundingMode == null || dateRoundingMode is DBNull || dateValue == null || dateValue is DBNull)
                    return null;
                if (dateValue is long && (dateRoundingMode is long || dateRoundingMode is double))
                    return Math.Round(Convert.ToDouble(dateRoundingMode), (int)Math.Max(0, Math.Min(15, (long)dateValue)), MidpointRounding.AwayFromZero);

                // If the mode cannot be parsed, dataRoundingType is left as the enum's default
                // value.
                System.Enum.TryParse(dateRoundingMode.ToString(), out DataRoundingType dataRoundingType);
                var parsed = System.DateTime.SpecifyKind(System.Convert.ToDateTime(dateValue), DateTimeKind.Utc);
                parsed = TypeUtil.RoundDate(dataRoundingType, parsed);

                // Converts through the current-culture string so the result matches how the cache
                // parses dates.
                return SQLiteConvert.ToDateTime(parsed.ToString(CultureInfo.CurrentCulture), SQLiteDateFormats.CurrentCulture, DateTimeKind.Unspecified, null);
            }
            return null;
        }
    }

}
