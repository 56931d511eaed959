/*
 * Holds one parsed Atlas function call: its name, the text ranges of the whole call and of its
 * parenthesized arguments, and the resolved arguments. The classification flags are answered by
 * the static name tests in ExcelFormulaParser.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;
using Constants = RalsaZo.Atlas.Common.PCL.Constants;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser
{
    public class AtlasFormulaRange
    {
        public TextRange FormulaRange { get; set; }
        public TextRange ParameterRange { get; set; }

        public List<FunctionArgument> Arguments { get; set; }
        public AtlasFormulaRange(string functionName, TextRange formulaRange, TextRange parameterRange, List<FunctionArgument> arguments)
        {
            FunctionName = functionName;
            FormulaRange = formulaRange;
            ParameterRange = parameterRange;
            Arguments = arguments;

            // FunctionName must be assigned before this line, and a null name throws here. This
            // flag is fixed at construction, unlike IsCache, IsSingleCell and IsLabel, which
            // recheck FunctionName on every read.
            IsMultiThreaded = FunctionName.EndsWith(Constants.Excel.ATLAS_FUNCTION_XLL_NAME_SUFFIX, System.StringComparison.OrdinalIgnoreCase);
        }
        public string FunctionName { get; set; }

        public bool IsMultiThreaded { get; }

        public IEnumerable<string> ExtractArguments()
        {
            return Arguments.Select(a => a.Text);
        }

        public bool IsCache => ExcelFormulaParser.IsCacheFunction(FunctionName);

        public bool IsSingleCell => ExcelFormulaParser.IsSingleCellFunction(FunctionName);
        
        public bool IsLabel => ExcelFormulaParser.IsLabelFunction(FunctionName);

        public string[] GetSingleCellConnections()
        {
            // The first argument's resolved text is split on "|". With no arguments this throws.
            return Arguments[0].Text.Split('|');
        }
    }
}
