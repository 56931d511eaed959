/*
 * Mutable struct of sum, count, minimum and maximum, with the average derived from them. Aggregate
 * combines two results into a new one and leaves both unchanged.
 */
using System;

namespace RalsaZo.Atlas.Common.PCL.Report
{
    public struct ValueResult
    {
        /// <summary>
        /// A zero count gives an average of 0 instead of a division error.
        /// </summary>
        public decimal Average => Count == 0 ? 0 : Sum / Count;
        public decimal Sum;
        public decimal Count;
        public decimal Min;
        public decimal Max;

        public ValueResult(decimal sum, decimal count, decimal min, decimal max)
        {
            Sum = sum;
            Count = count;
            Min = min;
            Max = max;
        }

        public ValueResult(ValueResult other)
        {
            Sum = other.Sum;
            Count = other.Count;
            Min = other.Min;
            Max = other.Max;
        }

        public ValueResult Aggregate(ValueResult other)
        {
            // For example, (sum 10, count 2, min 3, max 7) aggregated with (5, 1, 5, 5) gives (15,
            // 3, 3, 7) with average 5.
            ValueResult clone = new ValueResult(this);
            clone.Sum += other.Sum;
            clone.Count += other.Count;
            clone.Min = Math.Min(clone.Min, other.Min);
            clone.Max = Math.Max(clone.Max, other.Max);
            return clone;
        }
    }
}
