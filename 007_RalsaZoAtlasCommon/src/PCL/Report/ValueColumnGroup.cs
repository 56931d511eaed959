/*
 * Value column in a report grouping. It turns a row cell into a decimal and picks one statistic
 * from a ValueResult according to its Aggregation.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common.PCL.Report
{
    public class ValueColumnGroup : ColumnGroup
    {
        public ValueColumnGroup(PresentationLayer.Query.ReportColumn field, Aggregation aggregation, int index)
            : base(field, index)
        {
            Aggregation = aggregation;
        }

        public decimal GetValue(IList<object> row)
        {
            var value = GetData(row);

            try
            {
                // Convert.ToDecimal maps null to 0 and parses strings in the current culture. Any
                // failure is rethrown with the field name and the value's runtime type.
                return Convert.ToDecimal(value);
            }
            catch(Exception ex)
            {
                throw new Exception($"Numeric data expected for '{Field.Name}'. Got '{value.GetType().Name}' ({value})", ex);
            }
        }

        public Aggregation Aggregation { get; set; }

        public decimal GetValue(ValueResult value)
        {
            // Count is returned as the decimal count. An Aggregation outside these five throws
            // ArgumentOutOfRangeException.
            switch (Aggregation)
            {
                case Aggregation.Average:
                    return value.Average;
                case Aggregation.Sum:
                    return value.Sum;
                case Aggregation.Minimum:
                    return value.Min;
                case Aggregation.Maximum:
                    return value.Max;
                case Aggregation.Count:
                    return value.Count;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
