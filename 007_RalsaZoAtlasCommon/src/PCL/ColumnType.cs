/*
 * Column kinds: AX field, calculated field, managed column, rank, running balance and percentage.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum ColumnType
    {
        AXField,

        CalculatedField,

        ManagedColumn,

        Rank,

        RunningBalance,

        Percentage,
    }
}
