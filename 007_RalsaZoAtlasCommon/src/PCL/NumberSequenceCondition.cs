/*
 * Named conditions for number sequence handling, such as once only or every line.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum NumberSequenceCondition
    {
        InConnectionWithBalance,

        OnceOnly,

        EveryLine,

        ReuseCreateMulti,

        NumberSequenceExistsError,

        Insert
    }
}
