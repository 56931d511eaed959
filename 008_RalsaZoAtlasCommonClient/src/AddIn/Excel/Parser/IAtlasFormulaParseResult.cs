namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser
{
    /// <summary>
    /// One Atlas function call found in a cell formula (direct UDF call or native wrapper).
    /// </summary>
    public interface IAtlasFormulaParseResult
    {
        AtlasFormulaRange Formula { get; }
    }
}
