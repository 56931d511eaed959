/*
 * Evaluates a parsed formula tree to a value by visiting each node and returning a ValueEvalResult
 * that pairs the value with a type-name string. EvaluateFormat and EvaluateValue store the
 * supplied column data on the instance, parse the formula with the instance's AtlasFormulaParser
 * and then visit the root. Column nodes therefore read whatever lists the latest call left behind.
 * Function calls are dispatched through Function.Functions, which receives this evaluator so
 * functions can visit their own arguments. Binary operators go to one BinaryOperation instance
 * shared by all evaluators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    public class ValueEvaluator: VisitorBase<ValueEvalResult>
    {
        readonly AtlasFormulaParser Parser = new AtlasFormulaParser();
        /// <summary>
        /// Created once in the static constructor and shared by every evaluator instance.
        /// </summary>
        private static BinaryOperation BinaryOperations;

        static ValueEvaluator()
        {
            BinaryOperations = new BinaryOperation();
        }

        public List<object> ColumnValues { get; set; }
        /// <summary>
        /// Defaults to true, so non-empty DateTime column values are read as UTC and returned in
        /// local time.
        /// </summary>
        public bool IsTreatDateAsUtc = true;
        public ValueEvaluator()
        {
            ColumnTypes = new List<string>();
            ColumnValues = new List<object>();
            ColumnLabels = new List<string>();
        }

        public object EvaluateFormat(string formula, IEnumerable<string> labels, IEnumerable<object> values, IEnumerable<string> types)
        {
            // An empty or null formula returns the double 0.0 without touching the column lists.
            if (string.IsNullOrEmpty(formula))
            {
                return 0.0;
            }

            // Labels, values and types are replaced together and matched by column index, so the
            // three sequences must line up. A null sequence makes ToList throw
            // ArgumentNullException.
            ColumnValues = values.ToList();
            ColumnLabels = labels.ToList();
            ColumnTypes = types.ToList();

            var node = Parser.Parse(formula);
            var eval = VisitNode(node);
            return eval.Value;
        }

        public override ValueEvalResult VisitNestedExpressionNode(NestedExpressionNode node)
        {
            return VisitNode(node.Children[0]);
        }

        public decimal EvaluateValue(string formula, IEnumerable<object> values = null)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return 0;
            }

            // Omitting values keeps the ColumnValues from the previous call, and labels and types
            // are never updated here.
            if (values != null)
            {
                ColumnValues = values.ToList();
            }

            var node = Parser.ParseExpression(formula, 0);
            var eval = VisitNode(node);

            decimal result;
            try
            {
                // Convert.ToDecimal turns a null value into 0 and parses strings with the current
                // culture. A value that cannot be converted is rethrown below as
                // InvalidCastException, wrapping the original exception.
                result = Convert.ToDecimal(eval.Value);
            }
            catch (Exception ex)
            {
                // Reports the CLR type of the result value, not the formula type name.
                var type = eval == null || eval.Value == null ? "<NULL>" : eval.Value.GetType().ToString();

                throw new InvalidCastException(string.Format("Failed to cast '{0}' to decimal.", type), ex);
            }
            return result;
        }

        public override ValueEvalResult VisitColumnValue(ColumnVariableNode columnNode, int index)
        {
            var columnType = GetColumnType(columnNode.ColumnIndex);
            var columnValue = GetColumnValue(columnNode.ColumnIndex);

            // For DateTime columns, a null or string value, even a non-empty string, becomes an
            // empty result typed "String", so date functions receive "" rather than a date.
            if (columnType.Equals("DateTime"))
            {
                //if data is an empty string, null
                if (columnValue is string || columnValue == null)
                {
                    columnValue = string.Empty; //treat all strings as empty
                    columnType = "String";
                }
                else if (IsTreatDateAsUtc)
                {
                    // SpecifyKind relabels the value as UTC without shifting it, and ToLocalTime
                    // then shifts it. On a machine at UTC+2, 12:00 becomes 14:00. A value already
                    // of Local kind is relabelled and shifted the same way.
                    columnValue = DateTime.SpecifyKind(Convert.ToDateTime(columnValue), DateTimeKind.Utc).ToLocalTime();
                }
            }

            return new ValueEvalResult(columnValue, columnType);
        }

        public override ValueEvalResult VisitColumnLabel(ColumnVariableNode node, int index)
        {
            var label = GetColumnLabel(node.ColumnIndex);
            return new ValueEvalResult(label, "String");
        }

        public override ValueEvalResult VisitStringNode(StringNode node)
        {
            return new ValueEvalResult(node.Value, "String");
        }

        public override ValueEvalResult VisitBoolNode(BoolNode node)
        {
            return new ValueEvalResult(node.Value, "BOOL");
        }

        public override ValueEvalResult VisitFuncCallNode(FuncCallNode node)
        {
            Function fn;
            // The name is looked up exactly as written, without the lowercasing info() applies. An
            // unknown name throws NullReferenceException carrying that name.
            Function.Functions.TryGetValue(node.Name, out fn);
            if (fn == null)
                throw new NullReferenceException(string.Format("Unsupported method '{0}' ", node.Name));

            // Passing this evaluator lets the function decide which argument nodes to visit, which
            // is how if, and and or skip arguments.
            return fn.Invoke(this, node);
        }

        public override ValueEvalResult VisitFormatExpressionNode(FormatExpressionNode node)
        {
            var str = node.Format;
            var columns = new List<object>();
            foreach (var columnNode in node.Children)
            {
                var result = VisitNode(columnNode);
                var type = result.Type;
                var value = result.Value;
                // Each child is turned into a string by its type name before the composite format
                // runs. "Real" uses N2 in the current culture, so 1234.5 becomes "1,234.50" under
                // en-US; "Date" uses the short date pattern and "DateTime" the general pattern.
                // Any other type uses ToString, and null becomes "".
                if (type.Equals("Real"))
                    columns.Add(string.Format("{0:N2}", value));
                else if (type.Equals("Date"))
                    columns.Add(string.Format("{0:d}", value));
                else if (type.Equals("DateTime"))
                    columns.Add(string.Format("{0:G}", value));
                else
                    columns.Add((value ?? string.Empty).ToString());
            }

            return new ValueEvalResult(string.Format(str, columns.ToArray()), "String");
        }

        public override ValueEvalResult VisitCustomFormatNode(CustomFormatNode node)
        {
            object val = VisitNode(node.Children[0]).Value;
            // Doubled braces are literal, so the custom format yyyy-MM builds "{0:yyyy-MM}", and
            // the value is formatted with that specifier.
            string fmt = string.Format("{{0:{0}}}", node.CustomFormat);
            return new ValueEvalResult(string.Format(fmt, val), "String");
        }

        public override ValueEvalResult VisitBinaryOperationNode(BinaryOperationNode node)
        {
            Operation op = node.Operator;
            var left = VisitNode(node.Children[0]);
            // Both operands are always evaluated, left then right, before the shared
            // BinaryOperation applies the operator, so nothing short-circuits here.
            var right = VisitNode(node.Children[1]);

            return BinaryOperations.Invoke(op, left, right);
        }

        public override ValueEvalResult VisitUnaryNode(UnaryNode unary)
        {
            var subject = VisitNode(unary.Children[0]);
            // Only negation of a numeric operand is supported, and the result is a decimal that
            // keeps the operand's type name. Any other operator or type throws
            // InvalidOperationException.
            if (IsNumeric(subject) && unary.Operator == "-")
            {
                return new ValueEvalResult(-Convert.ToDecimal(subject.Value), subject.Type);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Unsupported operation '{0}' on type '{1}'", unary.Operator, subject.Type));
            }
        }

        public override ValueEvalResult VisitColumnValueNode(ColumnValueNode columnNode)
        {
            var columnType = GetColumnType(columnNode.ColumnIndex);
            var columnValue = GetColumnValue(columnNode.ColumnIndex);

            // Same DateTime handling as VisitColumnValue, for the ColumnValueNode form of a column
            // reference.
            if (columnType.Equals("DateTime"))
            {
                //if data is an empty string, null
                if (columnValue is string || columnValue == null)
                {
                    columnValue = string.Empty; //treat all strings as empty
                    columnType = "String";
                }
                else if (IsTreatDateAsUtc)
                {
                    columnValue = DateTime.SpecifyKind(Convert.ToDateTime(columnValue), DateTimeKind.Utc).ToLocalTime();
                }
            }

            return new ValueEvalResult(columnValue, columnType);
        }

        public override ValueEvalResult VisitNumberNode(NumberNode numberNode)
        {
            // A literal with a decimal part is typed "Real"; any other number is typed "Integer".
            return new ValueEvalResult(numberNode.Value, numberNode.HasDecimal ? "Real" : "Integer");
        }

        private object GetColumnValue(int columnIndex)
        {
            try
            {
                return ColumnValues[columnIndex];
            }
            catch
            {
                // Any indexing failure, a negative index included, is rethrown as
                // IndexOutOfRangeException naming the index and the current count, e.g. index 5
                // with 3 values.
                throw new IndexOutOfRangeException(string.Format("Column index {0} out of column values range ({1})", columnIndex, ColumnValues.Count));
            }
        }
    }

    public class ValueEvalResult : EvalResultBase
    {
        public ValueEvalResult(object value, String type)
        {
            Value = value;
            Type = type;
        }

        /// <summary>
        /// Value is untyped. The Type string set in the constructor is what formatting, type checks
        /// and the functions switch on.
        /// </summary>
        public object Value { get; set; }
    }
}
