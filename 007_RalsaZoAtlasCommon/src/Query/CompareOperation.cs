/*
 * Comparison operators for filters, from equality through ranges to Like and Null tests.
 */
namespace RalsaZo.Atlas.Common.Query
{
    public enum CompareOperation
    {
        Equals,

        GreaterThan,

        GreaterThanEqual,

        LessThan,

        LessThanEqual,

        Between,

        Like,

        Null
    }
}
