namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    /// <summary>
    /// Result of visiting a node; Type is the formula type name ("Integer", "Real", "String", ...).
    /// </summary>
    public abstract class EvalResultBase
    {
        public string Type { get; set; }
    }
}
