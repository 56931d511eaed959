/*
 * Wraps one direct Atlas call, found by ParseUDFFormula, in an AtlasFormulaRange built from its
 * name, ranges and arguments.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser
{
    public class UDFFormulaParseResult : IAtlasFormulaParseResult
    {
        public UDFFormulaParseResult(string functionName, TextRange formulaRange, TextRange parameterRange, List<FunctionArgument> arguments)
        {
            Formula = new AtlasFormulaRange(functionName, formulaRange, parameterRange, arguments);
        }

        public AtlasFormulaRange Formula { get; set; }
    }
}
