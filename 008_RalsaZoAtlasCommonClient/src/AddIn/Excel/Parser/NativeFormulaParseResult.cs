/*
 * Holds one wrapped Atlas call found by ParseNativeFormula: the call itself, its metadata, the raw
 * ranges of all CONCATENATE arguments, and the range of the cached result.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser
{
    public class NativeFormulaParseResult : IAtlasFormulaParseResult
    {
        public NativeFormulaParseResult(string functionName, string metadata, TextRange formulaRange, TextRange parameterRange, List<FunctionArgument> arguments, List<TextRange> rawArgumentRanges)
        {
            Formula = new AtlasFormulaRange(functionName, formulaRange, parameterRange, arguments);
            Metadata = metadata;
            // A null list is replaced by an empty one, so callers can enumerate without checking.
            RawArguments = rawArgumentRanges ?? new List<TextRange>();
        }

        public List<TextRange> RawArguments { get; set; }

        public AtlasFormulaRange Formula { get; }
        public string Metadata { get; set; }
        private TextRange ResultRange { get; set; }

        public void SetResultOffset(TextRange resultRange)
        {
            ResultRange = resultRange;
        }

        /// <summary>
        /// ResultRange is only set by SetResultOffset, so that call must come first or this throws.
        /// The work itself is done by TextRange.ReplaceText.
        /// </summary>
        public string ReplaceResult(string formula, string text)
        {
            return ResultRange.ReplaceText(formula, text);
        }
    }
}
