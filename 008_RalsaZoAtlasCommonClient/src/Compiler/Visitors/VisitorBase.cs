/*
 * Base for tree walkers that turn each formula node into a result of type T. VisitNode matches the
 * node's runtime type and calls the matching abstract Visit method, which a subclass implements
 * and may use to call VisitNode again on child nodes. Column type and label lookups share one
 * bounds check, which throws IndexOutOfRangeException when the list is unset or the index falls
 * outside it.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    /// <summary>
    /// Walks a formula tree, dispatching each node to its Visit method. Column types and labels
    /// are parallel lists indexed by column.
    /// </summary>
    public abstract class VisitorBase<T>
    {
        /// <summary>
        /// Set by the caller before visiting; GetColumnType reads it by column index, so it must
        /// line up with ColumnLabels.
        /// </summary>
        public List<string> ColumnTypes { get; set; }

        public List<string> ColumnLabels { get; set; }

        /// <summary>
        /// A column variable with the label operator ("@", or "?" in the {?n} form) reads the
        /// column's label; any other operator reads its value.
        /// </summary>
        public virtual T VisitNode(AstNode node)
        {
            switch (node)
            {
                // The first case that matches wins, so a ColumnVariableNode is routed here before
                // any later case is tried.
                case ColumnVariableNode n: return n.Op == "@" || n.Op == "?" ? VisitColumnLabel(n, n.ColumnIndex) : VisitColumnValue(n, n.ColumnIndex);
                case ColumnValueNode n: return VisitColumnValueNode(n);
                case StringNode n: return VisitStringNode(n);
                case BoolNode n: return VisitBoolNode(n);
                case NumberNode n: return VisitNumberNode(n);
                case FuncCallNode n: return VisitFuncCallNode(n);
                case NestedExpressionNode n: return VisitNestedExpressionNode(n);
                case FormatExpressionNode n: return VisitFormatExpressionNode(n);
                case CustomFormatNode n: return VisitCustomFormatNode(n);
                case BinaryOperationNode n: return VisitBinaryOperationNode(n);
                case UnaryNode n: return VisitUnaryNode(n);
                // A null node matches no type pattern and also ends here, with the message
                // "Unsupported node " followed by nothing.
                default: throw new NotSupportedException("Unsupported node " + node);
            }
        }

        public abstract T VisitColumnValue(ColumnVariableNode node, int index);
        public abstract T VisitColumnLabel(ColumnVariableNode node, int index);
        public abstract T VisitStringNode(StringNode node);
        public abstract T VisitBoolNode(BoolNode node);
        public abstract T VisitFuncCallNode(FuncCallNode node);
        public abstract T VisitNestedExpressionNode(NestedExpressionNode node);
        public abstract T VisitFormatExpressionNode(FormatExpressionNode node);
        public abstract T VisitCustomFormatNode(CustomFormatNode node);
        public abstract T VisitBinaryOperationNode(BinaryOperationNode node);
        public abstract T VisitUnaryNode(UnaryNode node);
        public abstract T VisitColumnValueNode(ColumnValueNode node);
        public abstract T VisitNumberNode(NumberNode node);

        public string GetColumnType(int index)
        {
            return GetColumn(ColumnTypes, index, "types");
        }

        public string GetColumnLabel(int index)
        {
            return GetColumn(ColumnLabels, index, "labels");
        }

        public bool IsNumeric(EvalResultBase result)
        {
            return result.Type.IsNumeric();
        }

        private static string GetColumn(List<string> list, int index, string what)
        {
            // Example: with three column types, index 3 throws "Column index 3 out of column types
            // range (3)", and an unset list reports a count of 0.
            if (list == null || index < 0 || index >= list.Count)
                throw new IndexOutOfRangeException(string.Format("Column index {0} out of column {1} range ({2})", index, what, list?.Count ?? 0));
            return list[index];
        }
    }
}
