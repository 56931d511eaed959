namespace RalsaZo.Atlas.Common.PCL
{
    public enum Aggregation
    {
        /// <summary>
        /// None is -1 so that zero stays Average; default(Aggregation) is therefore Average, not
        /// None.
        /// </summary>
        None = -1,

        Average = 0,

        Sum = 1,

        Minimum = 2,

        Maximum = 3,

        Count = 4,

        Database = 5,

        /// <summary>
        /// Used in Financial Expert to paste as a formula with multiple field range aggregation
        /// </summary>
        MultipleFieldSum = 6
    }
}
