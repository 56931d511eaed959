/*
 * Finds Atlas function calls inside an Excel formula string and reports their names, positions and
 * arguments. Two regexes locate candidates: direct calls of the function followed by "(", and the
 * wrapped form that starts with IFERROR(NOT(CONCATENATE("name",. For each hit, ParameterParser
 * parses the balanced parentheses from the opening paren to get exact ranges, and argument text is
 * resolved through Extension.ResolveText. The two kinds of result are concatenated and can be
 * ordered by start position. GenerateNativeFormula writes the wrapped form that ParseNativeFormula
 * reads back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser
{
    public class ExcelFormulaParser
    {
        public static readonly string NativeFormulaPrefixSearch = Constants.Excel.NATIVE_FORMULA_PREFIX;

        private static readonly string XLL_FUNCTION_NAME_SUFFIX = Constants.Excel.ATLAS_FUNCTION_XLL_NAME_SUFFIX;
        public static readonly string ATLAS_FUNCTION_NAME = Constants.Excel.ATLAS_FUNCTION_NAME;

        public static readonly Regex UDFFormulaRegex;
        public static readonly Regex NativeFormulaRegex;

        static ExcelFormulaParser()
        {
            string atlasPrefix = Regex.Escape(Constants.Excel.ATLAS_FUNCTION_NAME_FULL_PREFIX);
            string functionSuffixes = "(CACHE|" + XLL_FUNCTION_NAME_SUFFIX + "|LOOKUP|LABEL)";
            // The prefix before the function name is optional, and the suffix is one of CACHE, the
            // XLL suffix, LOOKUP or LABEL. The "function" group excludes the prefix, while
            // "fullfunction" and the match index include it.
            UDFFormulaRegex = new Regex($@"(?<fullfunction>({atlasPrefix})?(?<function>{ATLAS_FUNCTION_NAME}({functionSuffixes})?))(?<op_paren>\()", RegexOptions.IgnoreCase | RegexOptions.Compiled); // NOTE: This expression is only used to get what function are being used. The parser should be used after we know what functions are being used
            // Only the head of the wrapped call is matched, and the quoted function name inside
            // CONCATENATE must be followed directly by a comma.
            NativeFormulaRegex = new Regex($@"IFERROR(?<op_paren>\()NOT\(CONCATENATE(?<atlas_op_paren>\()""{ATLAS_FUNCTION_NAME}({functionSuffixes})?"",", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }
        
        /// <summary>
        /// Generate the native excel layer function call that we use to lazily insert the return value into the cell.
        /// </summary>
        public static string GenerateNativeFormula(string functionName, string metadata, string arguments, object cellValue)
        {
            string resultArg = FormatNativeFormulaResult(cellValue);

            // Output is the native prefix followed by ("name","metadata",arguments)),result). The
            // name and metadata are placed inside quotes as given.
            return $"{Constants.Excel.NATIVE_FORMULA_PREFIX}(\"{functionName}\",\"{metadata}\",{arguments})),{resultArg})";
        }

        public static string FormatNativeFormulaResult(object cellValue)
        {
            string resultArg;

            var cellValueStr = cellValue as string;

            // Strings become a quoted Excel literal with doubled quotes, so a"b becomes "a""b".
            if (cellValueStr != null)
            {
                resultArg = cellValueStr.EscapeFullText();
            }
            else
            {
                // Other values are formatted with the invariant culture, so 1.5 gives 1.5 and not
                // 1,5 on a comma-decimal system. Null becomes 0.
                resultArg = Extension.FormatString($"{cellValue ?? 0}");
            }

            return resultArg;
        }

        public IEnumerable<IAtlasFormulaParseResult> ParseFormulaInReverse(string formula)
        {
            // Descending start order lets a caller replace text from the end of the formula
            // backwards without shifting the offsets of results it has yet to handle.
            return ParseFormulasUnordered(formula).OrderByDescending(result => result.Formula.FormulaRange.Start);
        }

        public IEnumerable<IAtlasFormulaParseResult> ParseFormulaInOrder(string formula)
        {
            return ParseFormulasUnordered(formula).OrderBy(result => result.Formula.FormulaRange.Start);
        }

        public IEnumerable<IAtlasFormulaParseResult> ParseFormulasUnordered(string formula)
        {
            // All direct-call results come before all wrapped-form results; nothing is sorted
            // here.
            return ParseUDFFormula(formula).Cast<IAtlasFormulaParseResult>().Concat(ParseNativeFormula(formula));
        }

        private IEnumerable<UDFFormulaParseResult> ParseUDFFormula(string formula)
        {
            var regexMatches = UDFFormulaRegex.Matches(formula);
            if (regexMatches.Count > 0)
            {
                foreach (Match regexMatch in regexMatches)
                {
                    int formulaStart = regexMatch.Index;
                    int argsStart = regexMatch.Groups["op_paren"].Index;

                    // Results are listed with the outermost parenthesis first, so index 0 is the
                    // argument list of the matched call itself.
                    var parseResults = ParameterParser.Parse(formula, argsStart)[0];

                    // The full range starts at the match, including any prefix, and ends just
                    // after the closing parenthesis. The parameter range starts at "(".
                    var range = new TextRange(formulaStart, parseResults.EndIndex, formula);
                    var parameterRange = new TextRange(argsStart, parseResults.EndIndex, formula);

                    string function = regexMatch.Groups["function"].Value;
                    // Quoted literals are unquoted and anything else gets a leading "=", so "x"
                    // becomes x and A1 becomes =A1.
                    var arguments = parseResults.Arguments.Select(arg => new FunctionArgument(arg, arg.GetText(formula).ResolveText()))
                                                .ToList();


                    yield return new UDFFormulaParseResult(function, range, parameterRange, arguments);
                }
            }
        }

        /// <summary>
        /// Call native formula, pass Atlas result directly as second argument.
        /// </summary>
        public IEnumerable<NativeFormulaParseResult> ParseNativeFormula(string formula)
        {
            var regexMatches = NativeFormulaRegex.Matches(formula);
            if (regexMatches.Count > 0)
            {
                foreach (Match regexMatch in regexMatches)
                {
                    int entireSequenceStart = regexMatch.Index;
                    int argsStart = regexMatch.Groups["op_paren"].Index;
                    int innerArgsStart = regexMatch.Groups["atlas_op_paren"].Index;

                    // Parsing starts at IFERROR's "(". For the shape GenerateNativeFormula writes,
                    // index 0 is IFERROR's list (NOT(...) and the result), index 1 is NOT's list,
                    // and index 2 is CONCATENATE's list. Calls nested inside CONCATENATE close
                    // earlier, so they land after it in the list.
                    var parseResults = ParameterParser.Parse(formula, argsStart);
                    // With fewer than three parenthesis groups, the match is skipped without
                    // producing a result.
                    if (parseResults.Count >= 3)
                    {
                        var innerFunctionCall = parseResults[2];
                        var concatenation = parseResults[0];

                        if (concatenation.Arguments.Count != 2)
                            throw new System.Exception($"Native Atlas function expected 2 arguments but was {concatenation.Arguments.Count}");

                        var entireSequenceEnd = concatenation.EndIndex;
                        // The second IFERROR argument is the range holding the cached result. It
                        // is stored on the result for ReplaceResult.
                        var resultCell = concatenation.Arguments[1];

                        var atlasFunctionName = innerFunctionCall.Arguments[0].GetText(formula).ResolveText();
                        // ResolveText prefixes "=" to anything that isn't a whole quoted literal.
                        // A function name given as a reference or expression is therefore skipped,
                        // and only a literal name yields a result.
                        if (!atlasFunctionName.StartsWith("="))
                        {
                            var metadata = innerFunctionCall.Arguments[1].GetText(formula).ResolveText();

                            var entireSequenceRange = new TextRange(entireSequenceStart, entireSequenceEnd, formula);

                            // This parameter range starts at CONCATENATE's "(" and ends after its
                            // ")".
                            var innerFunctionNameRange = new TextRange(innerArgsStart, innerFunctionCall.EndIndex, formula);

                            // The first two CONCATENATE arguments are the function name and the
                            // metadata, so only the rest become call arguments. The unskipped
                            // ranges are passed in as raw arguments.
                            var arguments = innerFunctionCall.Arguments.Skip(2).Select(arg => new FunctionArgument(arg, arg.GetText(formula).ResolveText())).ToList();


                            var result = new NativeFormulaParseResult(atlasFunctionName, metadata, entireSequenceRange, innerFunctionNameRange, arguments, innerFunctionCall.Arguments);
                            result.SetResultOffset(resultCell);
                            yield return result;
                        }
                    }
                }
            }
        }

        public static bool IsSingleCellFunction(string functionName)
        {
            var comparison = System.StringComparison.OrdinalIgnoreCase;
            // Every test here is a case-insensitive suffix check, so any prefix before the name
            // still matches. Lookup functions also count as single-cell.
            return functionName.EndsWith(Constants.Excel.ATLAS_FUNCTION_NAME_FULL, comparison) ||
                   functionName.EndsWith(Constants.Excel.ATLAS_FUNCTION_NAME, comparison) ||
                   functionName.EndsWith(Constants.Excel.ATLAS_FUNCTION_XLL_NAME, comparison) ||
                   IsLookupFunction(functionName);
        }

        public static bool IsLookupFunction(string functionName)
        {
            var comparison = System.StringComparison.OrdinalIgnoreCase;
            return functionName.EndsWith(Constants.Excel.ATLAS_LOOKUP_FUNCTION_NAME, comparison);
        }
        
        public static bool IsLabelFunction(string functionName)
        {
            var comparison = System.StringComparison.OrdinalIgnoreCase;
            return functionName.EndsWith("ATLASXLLABEL", comparison);
        }

        public static bool IsCacheFunction(string functionName)
        {
            var comparison = System.StringComparison.OrdinalIgnoreCase;
            return functionName.EndsWith(Constants.Excel.ATLAS_CACHE_FUNCTION_NAME, comparison) ||
                   functionName.EndsWith(Constants.Excel.ATLAS_CACHE_FUNCTION_NAME_FULL, comparison);
        }
    }
}
