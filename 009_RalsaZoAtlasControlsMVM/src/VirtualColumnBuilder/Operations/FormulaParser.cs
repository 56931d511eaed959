/*
 * Wraps AtlasFormulaParser so each syntax has one method that returns the tree and the error
 * message together.
 */
using RalsaZo.Atlas.CommonClient.Compiler;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class FormulaParser
    {
        private AtlasFormulaParser GetParser()
        {
            // A new parser per call keeps one parse's ErrorMessage out of the next;
            // IsRaiseException is set to false on each one.
            return new AtlasFormulaParser {IsRaiseException = false};
        }

        public ParseResult ParseRaw(string formula)
        {
            var parser = GetParser();
            return new ParseResult(parser.Parse(formula), parser.ErrorMessage);
        }

        public ParseResult ParseValue(string formula)
        {
            var parser = GetParser();
            return new ParseResult(parser.ParseValueFormula(formula), parser.ErrorMessage);
        }

        public ParseResult ParseInnerText(string formula)
        {
            var parser = GetParser();
            return new ParseResult(parser.ParseInnerFormat(formula, 0), parser.ErrorMessage);
        }

        public ParseResult ParseNestedValue(string formula)
        {
            var parser = GetParser();
            return new ParseResult(parser.ParseNestedExpression(formula, 0), parser.ErrorMessage);
        }

        public class ParseResult
        {
            public AstNode Node { get; }

            public string Error { get; }

            /// <summary>
            /// A missing node counts as failure even when the message is empty or whitespace, and a
            /// non-blank message counts as failure even when a node was built.
            /// </summary>
            public bool HasError { get { return !string.IsNullOrWhiteSpace(Error) || Node == null; } }

            public bool Success { get { return !HasError; } }

            public ParseResult(AstNode node, string error)
            {
                Node = node;
                Error = error;
            }
        }
    }
}
