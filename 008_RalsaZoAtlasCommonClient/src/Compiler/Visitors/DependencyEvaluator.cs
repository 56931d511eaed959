/*
 * Computes which column indices an expression reads by walking its syntax tree. Column nodes, both
 * value and label references, return their own ColumnIndex. Literal nodes return an empty result.
 * Every composite node visits its children, flattens their index lists and removes duplicates with
 * Distinct. For example, an expression that reads column 2 twice and column 5 once yields the
 * indices 2 and 5.
 */
namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    using System.Linq;

    public class DependencyEvaluator : VisitorBase<DependencyResult>
    {
        public override DependencyResult VisitColumnValue(ColumnVariableNode node, int index)
        {
            return new DependencyResult(node.ColumnIndex);
        }

        /// <summary>
        /// Referring to a column's label also counts as depending on that column, just like
        /// referring to its value.
        /// </summary>
        public override DependencyResult VisitColumnLabel(ColumnVariableNode node, int index)
        {
            return new DependencyResult(node.ColumnIndex);
        }

        public override DependencyResult VisitStringNode(StringNode node)
        {
            return new DependencyResult();
        }

        public override DependencyResult VisitBoolNode(BoolNode node)
        {
            return new DependencyResult();
        }

        public override DependencyResult VisitFuncCallNode(FuncCallNode node)
        {
            // Each child is visited recursively through the base dispatcher, and its list is
            // flattened. Distinct removes indices that more than one child reports.
            return new DependencyResult((from res in node.Children select base.VisitNode(res) into res
                select res.DependentColumnIndices into res
                from i in res
                select i).Distinct());
        }

        public override DependencyResult VisitNestedExpressionNode(NestedExpressionNode node)
        {
            return new DependencyResult((from res in node.Children select base.VisitNode(res) into res
                select res.DependentColumnIndices into res
                from i in res
                select i).Distinct());
        }

        public override DependencyResult VisitFormatExpressionNode(FormatExpressionNode node)
        {
            return new DependencyResult((from res in node.Children select base.VisitNode(res) into res
                select res.DependentColumnIndices into res
                from i in res
                select i).Distinct());
        }

        public override DependencyResult VisitCustomFormatNode(CustomFormatNode node)
        {
            return new DependencyResult((from res in node.Children select base.VisitNode(res) into res
                select res.DependentColumnIndices into res
                from i in res
                select i).Distinct());
        }

        public override DependencyResult VisitBinaryOperationNode(BinaryOperationNode node)
        {
            return new DependencyResult((from res in node.Children select base.VisitNode(res) into res
                select res.DependentColumnIndices into res
                from i in res
                select i).Distinct());
        }

        public override DependencyResult VisitUnaryNode(UnaryNode node)
        {
            return new DependencyResult((from res in node.Children select base.VisitNode(res) into res
                select res.DependentColumnIndices into res
                from i in res
                select i).Distinct());
        }

        public override DependencyResult VisitColumnValueNode(ColumnValueNode node)
        {
            return new DependencyResult(node.ColumnIndex);
        }

        /// <summary>
        /// Numeric literals read no columns, so the result is empty.
        /// </summary>
        public override DependencyResult VisitNumberNode(NumberNode numberNode)
        {
            return new DependencyResult();
        }
    }
}
