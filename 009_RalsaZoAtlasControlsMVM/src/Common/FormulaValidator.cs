/*
 * Checks formula text with an AtlasFormulaParser that is told not to raise exceptions, and treats
 * an empty ErrorMessage as success. Validate only reports whether the text parsed. EvaluateType
 * also walks the parsed tree with EvaluateTypeVisitor, using the given column types, to produce
 * the formula's result type. On any parse error or exception it returns an empty string and puts
 * the message in error.
 */
using RalsaZo.Atlas.CommonClient.Compiler;
using RalsaZo.Atlas.CommonClient.Compiler.Visitors;
using System;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public static class FormulaValidator
    {
        public static bool Validate(string formula)
        {
            try
            {
                AtlasFormulaParser parser = new AtlasFormulaParser { IsRaiseException = false };
                parser.Parse(formula);
                return string.IsNullOrEmpty(parser.ErrorMessage);
            }
            catch { return false; }
        }

        public static string EvaluateType(string formula, List<string> columnTypes, out string error)
        {
            try {
                // error is set first, so the out parameter has a value on every path; after a
                // successful evaluation it stays empty.
                error = "";
                AtlasFormulaParser parser = new AtlasFormulaParser();
                parser.IsRaiseException = false;
                AstNode parsedAst = parser.Parse(formula);
                if (string.IsNullOrEmpty(parser.ErrorMessage))
                {
                    EvaluateTypeVisitor typeVisitor = new EvaluateTypeVisitor();
                    typeVisitor.ColumnTypes = columnTypes;
                    // The result type is whatever the visitor returns for the root node of the
                    // parsed tree.
                    return typeVisitor.VisitNode(parsedAst);
                }
                else
                {
                    error = parser.ErrorMessage;
                    return string.Empty;
                }
            }
            catch (Exception ex) {error = ex.Message; return string.Empty;}
        }
    }
}
