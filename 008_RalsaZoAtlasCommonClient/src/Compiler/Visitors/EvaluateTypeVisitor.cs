/*
 * Infers the static type name of each expression node without evaluating it. Literals map to fixed
 * types, column values take the column's type from the base class, and labels, formats and strings
 * are typed "String". Binary operators use the same BinaryOperationTypeEvaluator table that
 * BinaryOperation uses at run time. Function calls are checked through the Function registry. An
 * invalid combination surfaces here as an exception instead of during evaluation.
 */
namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class EvaluateTypeVisitor : VisitorBase<string>
    {
        /// <summary>
        /// Static and shared by every visitor instance; the evaluator holds no fields, so sharing
        /// it carries no state between visits.
        /// </summary>
        private static BinaryOperationTypeEvaluator _binaryOperationType = new BinaryOperationTypeEvaluator();

        public override string VisitColumnValue(ColumnVariableNode node, int index)
        {
            return base.GetColumnType(node.ColumnIndex);
        }

        /// <summary>
        /// A column label is always text, whatever the type of the column's values.
        /// </summary>
        public override string VisitColumnLabel(ColumnVariableNode node, int index)
        {
            return "String";
        }

        public override string VisitStringNode(StringNode node)
        {
            return "String";
        }

        public override string VisitBoolNode(BoolNode node)
        {
            return "BOOL";
        }

        public override string VisitNestedExpressionNode(NestedExpressionNode node)
        {
            // A parenthesised expression has the type of its single inner expression.
            return base.VisitNode(node.Children[0]);
        }

        public override string VisitFuncCallNode(FuncCallNode node)
        {
            // Argument types are inferred first, so a bad nested argument throws before the
            // function itself is looked up.
            List<string> list = (from argNode in node.Children select base.VisitNode(argNode)).ToList<string>();
            Function function = null;
            // The lookup ignores case because of the registry's comparer, so "DATE" and "date"
            // find the same function.
            Function.Functions.TryGetValue(node.Name, out function);
            if (function == null)
            {
                    throw new NullReferenceException(string.Format("Unsupported method '{0}' ", node.Name));
            }
            // Arity and argument-type errors from the function are raised here, before its return
            // type is requested.
            function.TypeCheckArguments(list);
            return function.GetReturnType(list);
        }

        public override string VisitFormatExpressionNode(FormatExpressionNode node)
        {
            return "String";
        }

        public override string VisitCustomFormatNode(CustomFormatNode node)
        {
            return "String";
        }

        public override string VisitBinaryOperationNode(BinaryOperationNode node)
        {
            // The left child is visited before the right; the two type names then go through the
            // same table that BinaryOperation.Invoke uses.
            return _binaryOperationType.EvaluateType(node.Operator, base.VisitNode(node.Children[0]), base.VisitNode(node.Children[1]));
        }

        public override string VisitUnaryNode(UnaryNode unary)
        {
            // A unary operator keeps its operand's type.
            return base.VisitNode(unary.Children[0]);
        }

        public override string VisitColumnValueNode(ColumnValueNode columnNode)
        {
            return base.GetColumnType(columnNode.ColumnIndex);
        }

        public override string VisitNumberNode(NumberNode numberNode)
        {
            // A literal without a decimal point is typed "Integer", so 3 is "Integer" and 3.0 is
            // "Real".
            if (!numberNode.HasDecimal)
            {
                return "Integer";
            }
            return "Real";
        }
    }
}
