/*
 * Base for resolvers that return the values of a content control. Derived classes implement
 * Resolve, and DateRoundingPostProcess can then rewrite the date values of a rounded date field
 * into the ranges those dates stand for.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public abstract class ControlResolverBase
    {
        /// <summary>
        ///     Get content control values
        /// </summary>
        public abstract ResolveControlResult Resolve(ResolveControlParameter parameter);

        protected void DateRoundingPostProcess(ResolveControlParameter parameter, ResolveControlResult result, ReportColumn reportColumn)
        {
            // Runs only for contextual, expand-requested resolution of a field column whose field
            // has a rounding; otherwise Values is left as it is.
            if (!parameter.IsContextual) return;
            if (!parameter.IsExpandRoundedDates) return;
            var fieldColumn = reportColumn?.Column as FieldColumn;
            if (fieldColumn == null) return;
            if (fieldColumn.Field.DataRounding == DataRoundingType.None) return;

            Func<DateTime, string> format = (date) => date.ToString("d");
            ExpandDateDelegate expandRange = TypeUtil.ExpandDateRoundingRange(fieldColumn.Field.DataRounding);
            Func<DateTime, object> convert = (date) =>
            {

                var dates = expandRange(date);
                // Two or more dates become a "start..end" text in the current culture's short date
                // pattern; a single date is returned as a DateTime.
                if (dates.Length > 1)
                {
                    return format(dates[0]) + ".." + format(dates[1]);
                }

                return dates[0];
            };
            var list = new List<object>();
            foreach (var value in result.Values)
            {
                var parsed = false;
                DateTime date = DateTime.MinValue;
                if (value is string)
                {
                    parsed = DateTime.TryParse((string)value, out date);
                }
                else if (value is DateTime)
                {
                    parsed = true;
                    date = (DateTime)value;
                }
                // Strings that DateTime.TryParse rejects, and values of other types, are copied
                // unchanged, so list positions stay aligned with the input.
                list.Add(parsed ? convert(date) : value);
            }

            result.Values = list;
        }
    }
}
