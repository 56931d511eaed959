/*
 * Maps an operator and the type names of its two operands to the type name of its result, without
 * touching any values. Both runtime evaluation (BinaryOperation.Invoke) and static checking
 * (EvaluateTypeVisitor) call EvaluateType, so this table decides which combinations of types are
 * legal. An unsupported left type throws inside the outer switch. A supported left type with an
 * unsupported right type breaks out of the switch to a second throw that names the right side.
 */
namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    using System;

    public class BinaryOperationTypeEvaluator
    {
        /// <summary>
        /// Result type for "+": numbers with numbers, numbers with dates and anything with a
        /// string.
        /// </summary>
        private string Add(string left, string right)
        {
            switch (left)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            // Two integer kinds keep the left name, so Int16 + Int64 is typed
                            // "Int16", even though BinaryOperation computes the value as a long.
                            return left;

                        case "Real":
                            // An integer plus a Real is typed "Real", which matches the decimal
                            // that BinaryOperation produces.
                            return right;

                        case "Date":
                        case "DateTime":
                            // An integer plus a date takes the date's own name, "Date" or
                            // "DateTime".
                            return right;

                        case "String":
                            return right;
                    }
                    break;

                case "Real":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return right;

                        case "Date":
                        case "DateTime":
                            return right;

                        case "String":
                            return right;
                    }
                    break;

                case "Date":
                case "DateTime":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return left;

                        case "String":
                            return right;
                    }
                    break;

                case "String":
                    // A string on the left makes the result "String" without looking at the right
                    // type, matching BinaryOperation, which turns any right value into text.
                    return left;

                default:
                    throw new NotSupportedException(string.Format("Not supported lvalue type ({0}+{1})", left, right));
            }
            // Reached only when a supported left type meets an unsupported right type, because the
            // inner switch breaks instead of returning.
            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}+{1})", left, right));
        }

        /// <summary>
        /// Result type for "-": numeric pairs and a date minus a number or a date; strings are not
        /// accepted on either side.
        /// </summary>
        private string Sub(string left, string right)
        {
            switch (left)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return right;
                    }
                    break;

                case "Real":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return right;
                    }
                    break;

                case "Date":
                case "DateTime":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return left;

                        case "Date":
                        case "DateTime":
                            // A date minus a date is typed "Integer", the count of days between
                            // them.
                            return "Integer";
                    }
                    break;

                default:
                    throw new NotSupportedException(string.Format("Not supported lvalue type ({0}-{1})", left, right));
            }
            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}-{1})", left, right));
        }

        /// <summary>
        /// Result type for "*", defined only for integer and Real operands; a Real on either side
        /// makes the result "Real".
        /// </summary>
        private string Mul(string left, string right)
        {
            switch (left)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return right;
                    }
                    break;

                case "Real":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return right;
                    }
                    break;

                default:
                    throw new NotSupportedException(string.Format("Not supported lvalue type ({0}*{1})", left, right));
            }
            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}*{1})", left, right));
        }

        /// <summary>
        /// Result type for "/", using the same numeric-only rules as "*".
        /// </summary>
        private string Div(string left, string right)
        {
            switch (left)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return right;
                    }
                    break;

                case "Real":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return right;
                    }
                    break;

                default:
                    throw new NotSupportedException(string.Format("Not supported lvalue type ({0}/{1})", left, right));
            }
            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}/{1})", left, right));
        }

        /// <summary>
        /// Result type for "%", using the same numeric-only rules as "*".
        /// </summary>
        private string Mod(string left, string right)
        {
            switch (left)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return right;
                    }
                    break;

                case "Real":
                    switch (right)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            return left;

                        case "Real":
                            return right;
                    }
                    break;

                default:
                    throw new NotSupportedException(string.Format("Not supported lvalue type ({0}%{1})", left, right));
            }
            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}%{1})", left, right));
        }

        /// <summary>
        /// Every comparison operator yields "BOOL" whatever the operand types are. Whether the two
        /// types can actually be compared is only found out by BinaryOperation.CompareTo at run
        /// time.
        /// </summary>
        private string CompareTo(string left, string right, Operation op)
        {
            switch (op)
            {
                case Operation.LT:
                case Operation.LTE:
                case Operation.GT:
                case Operation.GTE:
                case Operation.EQUAL:
                case Operation.NOTEQUAL:
                    return "BOOL";
            }
            throw new ArgumentOutOfRangeException("op");
        }

        /// <summary>
        /// Sends the operator to the matching rule method; an operator outside the eleven handled
        /// cases throws ArgumentOutOfRangeException.
        /// </summary>
        public string EvaluateType(Operation op, string left, string right)
        {
            switch (op)
            {
                case Operation.ADD:
                    return this.Add(left, right);

                case Operation.SUB:
                    return this.Sub(left, right);

                case Operation.MUL:
                    return this.Mul(left, right);

                case Operation.DIV:
                    return this.Div(left, right);

                case Operation.MOD:
                    return this.Mod(left, right);

                case Operation.LT:
                case Operation.LTE:
                case Operation.GT:
                case Operation.GTE:
                case Operation.EQUAL:
                case Operation.NOTEQUAL:
                    return this.CompareTo(left, right, op);
            }
            throw new ArgumentOutOfRangeException("op");
        }
    }
}
