/*
 * Wraps one collected node and its optional format node, and uses their ranges to cut the matching
 * pieces out of the source text.
 */
using RalsaZo.Atlas.CommonClient.Compiler;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Visitor
{
    public class VisitorToken
    {
        public VisitorToken(AstNode node, AstNode formatNode)
        {
            Node = node;
            FormatNode = formatNode;
        }

        public bool HasFormat => FormatNode != null;

        private AstNode Node { get;  }

        private AstNode FormatNode { get; }

        private Range NodeRange => Node.Range.ApplyOffset();

        private Range FormatRange => FormatNode?.Range.ApplyOffset();

        /// <summary>
        /// With a format present, the range covers both the node text and its format text.
        /// </summary>
        public Range FullRange => FormatRange == null ? NodeRange : Range.Union(NodeRange, FormatRange);

        private NestedExpressionNode Nested => Node as NestedExpressionNode;

        public ColumnValueNode Column => Node as ColumnValueNode;

        public ColumnVariableNode Variable => Node as ColumnVariableNode;

        public bool IsVariable => Variable != null;

        public bool IsColumn => Column != null;

        public bool IsNested => Nested != null;

        /// <summary>
        /// Drops the first and last character, so {dd/mm/yyyy} becomes dd/mm/yyyy; without a format
        /// node FormatRange is null, so check HasFormat first.
        /// </summary>
        public string GetFormatText(string text)
        {
            return Extract(FormatRange.GetText(text),1, 1);
        }

        public string GetNestedExpression(string text)
        {
            var nested = NodeRange.GetText(text);
            // Drops two leading characters and one trailing one: %([C5]+[C6]) has length 12, so
            // Substring(2, 9) gives [C5]+[C6].
            return nested.Substring(2, nested.Length-3);
        }

        private static string Extract(string text, int fromStart, int fromEnd)
        {
            return text.Substring(fromStart, text.Length - fromEnd - fromStart);
        }
    }
}
