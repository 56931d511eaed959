namespace RalsaZo.Atlas.CommonClient.Compiler
{
    /// <summary>
    /// Binary operators of the formula language.
    /// </summary>
    public enum Operation
    {
        Unknown,
        ADD,
        SUB,
        MUL,
        DIV,
        MOD,
        LT,
        LTE,
        GT,
        GTE,
        EQUAL,
        NOTEQUAL
    }
}
