/*
 * Evaluates a binary arithmetic or comparison operator on two already-evaluated operands, choosing
 * the arithmetic from each operand's type name. Invoke first asks BinaryOperationTypeEvaluator for
 * the result type, so an unsupported pair of types throws before any value is computed. It then
 * sends the operator to one private method per operator. Integer kinds are computed as long, Real
 * as decimal, and Date or DateTime as a DateTime cut to its date part. Each private method returns
 * its value with an empty type, and Invoke then stamps the evaluator's type onto it, so the static
 * and runtime types come from one table.
 */
namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    using System;

    public class BinaryOperation
    {
        /// <summary>
        /// Type name given to comparison results; it equals the "BOOL" literal that
        /// BinaryOperationTypeEvaluator returns, so a comparison carries the same type whether
        /// CompareTo or Invoke set it.
        /// </summary>
        public const string BOOLEAN_TYPE = "BOOL";
        /// <summary>
        /// Computes the result type before the value is computed; Invoke overwrites each result's
        /// Type with its answer.
        /// </summary>
        private readonly BinaryOperationTypeEvaluator _operationType = new BinaryOperationTypeEvaluator();

        /// <summary>
        /// Handles "+" by first choosing on the left type and then on the right type. Numbers add,
        /// a number and a date shift the date by whole days, and any pairing with a string
        /// concatenates. Any other pair throws NotSupportedException, naming both types.
        /// </summary>
        private ValueEvalResult Add(ValueEvalResult left, ValueEvalResult right)
        {
            object obj2;
            string type = left.Type;
            switch (type)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                {
                    // "Integer", "Int64" and "Int16" all widen to long here, so the arithmetic
                    // never depends on which integer kind was declared.
                    long num = Convert.ToInt64(left.Value);
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            obj2 = num + Convert.ToInt64(right.Value);
                            break;

                        case "Real":
                            // Mixing an integer with a Real moves both to decimal, so 2 + 0.5
                            // gives the decimal 2.5 and not a truncated integer.
                            obj2 = Convert.ToDecimal(num) + Convert.ToDecimal(right.Value);
                            break;

                        case "Date":
                        case "DateTime":
                        {
                            // Only the date part of the right operand is kept, so its time of day
                            // is dropped before the left number is added as days.
                            DateTime time = (DateTime) right.Value;
                            time = time.Date;
                            obj2 = time.AddDays((double) num);
                            break;
                        }
                        case "String":
                            // The long is converted to text and concatenated, so 5 + "x" yields
                            // the string "5x".
                            obj2 = num + ((string) right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}+{1})", left.Type, right.Type));
                    }
                    break;
                }
                case "Real":
                {
                    decimal num2 = Convert.ToDecimal(left.Value);
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            obj2 = num2 + Convert.ToDecimal(right.Value);
                            break;

                        case "Real":
                            obj2 = num2 + Convert.ToDecimal(right.Value);
                            break;

                        case "Date":
                        case "DateTime":
                        {
                            DateTime time2 = (DateTime) right.Value;
                            time2 = time2.Date;
                            // Convert.ToInt32 on a decimal rounds to the nearest integer, with
                            // ties going to the even one, so 2.5 adds 2 days and 3.5 adds 4.
                            obj2 = time2.AddDays((double) Convert.ToInt32(num2));
                            break;
                        }
                        case "String":
                            // The decimal is formatted with the current culture before it is
                            // concatenated, so the decimal separator in the text depends on the
                            // thread culture.
                            obj2 = num2 + ((string) right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}+{1})", left.Type, right.Type));
                    }
                    break;
                }
                case "Date":
                case "DateTime":
                {
                    DateTime time3 = (DateTime) left.Value;
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                        {
                            // The time of day on the left date is dropped, so date + 1 yields
                            // midnight of the following day.
                            DateTime time4 = time3.Date;
                            obj2 = time4.AddDays((double) Convert.ToInt64(right.Value));
                            break;
                        }
                        case "Real":
                        {
                            DateTime time5 = time3.Date;
                            // The Real is rounded to a whole number of days by Convert.ToInt64, so
                            // adding 1.4 adds one day.
                            obj2 = time5.AddDays((double) Convert.ToInt64(right.Value));
                            break;
                        }
                        case "String":
                            // The DateTime is formatted with its default ToString, which depends
                            // on the culture, and then concatenated with the string.
                            obj2 = time3 + ((string) right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}+{1})", left.Type, right.Type));
                    }
                    break;
                }
                case "String":
                {
                    // The left value must really be a string for this cast to work; the right
                    // value may be of any type, because it is turned into text with ToString.
                    string str = (string) left.Value;
                    string str2 = right.Value.ToString();
                    obj2 = str + str2;
                    break;
                }
                default:
                    throw new NotSupportedException(string.Format("Not supported lvalue type ({0}+{1})", left.Type, right.Type));
            }
            // The empty type is a placeholder; Invoke replaces it with the type the evaluator
            // computed.
            return new ValueEvalResult(obj2, string.Empty);
        }

        /// <summary>
        /// Handles "-" for number pairs and for a date minus a number of days or minus another
        /// date. Strings are rejected here, although "+" accepts them.
        /// </summary>
        private ValueEvalResult Sub(ValueEvalResult left, ValueEvalResult right)
        {
            object obj2;
            string type = left.Type;
            switch (type)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                {
                    long num = Convert.ToInt64(left.Value);
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            obj2 = num - Convert.ToInt64(right.Value);
                            break;

                        case "Real":
                            obj2 = Convert.ToDecimal(num) - Convert.ToDecimal(right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}-{1})", left.Type, right.Type));
                    }
                    break;
                }
                case "Real":
                {
                    decimal num3 = Convert.ToDecimal(left.Value);
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            // The long converts implicitly to decimal, so Real - Integer keeps a
                            // decimal result.
                            obj2 = num3 - Convert.ToInt64(right.Value);
                            break;

                        case "Real":
                            obj2 = num3 - Convert.ToDecimal(right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}-{1})", left.Type, right.Type));
                    }
                    break;
                }
                case "Date":
                case "DateTime":
                {
                    DateTime time4 = (DateTime) left.Value;
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                        {
                            DateTime time = time4.Date;
                            // The right operand is negated and then added as days to the left
                            // date's midnight, so date - 3 moves three days back.
                            obj2 = time.AddDays((double) -Convert.ToInt64(right.Value));
                            break;
                        }
                        case "Real":
                        {
                            DateTime time3 = time4.Date;
                            obj2 = time3.AddDays((double) -Convert.ToInt64(right.Value));
                            break;
                        }
                        case "Date":
                        case "DateTime":
                            // Both dates are cut to midnight, so the difference is a whole number
                            // of days, returned as the double TotalDays; an earlier left date
                            // gives a negative value.
                            obj2 = (time4.Date - ((DateTime) right.Value).Date).TotalDays;
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}-{1})", left.Type, right.Type));
                    }
                    break;
                }
                default:
                    throw new NotSupportedException(string.Format("Not supported lvalue type ({0}-{1})", left.Type, right.Type));
            }
            return new ValueEvalResult(obj2, string.Empty);
        }

        /// <summary>
        /// Handles "*" only for integer and Real operands, with the same widening rules as Add:
        /// long * long stays long, and anything involving a Real becomes decimal.
        /// </summary>
        private ValueEvalResult Mul(ValueEvalResult left, ValueEvalResult right)
        {
            object obj2;
            string type = left.Type;
            switch (type)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                {
                    long num = Convert.ToInt64(left.Value);
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            obj2 = num * Convert.ToInt64(right.Value);
                            break;

                        case "Real":
                            obj2 = Convert.ToDecimal(num) * Convert.ToDecimal(right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}*{1})", left.Type, right.Type));
                    }
                    break;
                }
                case "Real":
                {
                    decimal num3 = Convert.ToDecimal(left.Value);
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            obj2 = num3 * Convert.ToInt64(right.Value);
                            break;

                        case "Real":
                            obj2 = num3 * Convert.ToDecimal(right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}*{1})", left.Type, right.Type));
                    }
                    break;
                }
                default:
                    throw new NotSupportedException(string.Format("Not supported lvalue type ({0}*{1})", left.Type, right.Type));
            }
            return new ValueEvalResult(obj2, string.Empty);
        }

        /// <summary>
        /// Handles "/" for integer and Real operands. Two integer kinds use integer division, while
        /// any Real makes the division decimal.
        /// </summary>
        private ValueEvalResult Div(ValueEvalResult left, ValueEvalResult right)
        {
            object obj2;
            string type = left.Type;
            switch (type)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                {
                    long num = Convert.ToInt64(left.Value);
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            // Long division truncates toward zero, so 7 / 2 gives 3 and -7 / 2
                            // gives -3. A zero divisor throws DivideByZeroException.
                            obj2 = num / Convert.ToInt64(right.Value);
                            break;

                        case "Real":
                            // Decimal division keeps the fraction, so 7 / 2.0 gives 3.5. A zero
                            // divisor also throws DivideByZeroException here.
                            obj2 = Convert.ToDecimal(num) / Convert.ToDecimal(right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}/{1})", left.Type, right.Type));
                    }
                    break;
                }
                case "Real":
                {
                    decimal num3 = Convert.ToDecimal(left.Value);
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            obj2 = num3 / Convert.ToInt64(right.Value);
                            break;

                        case "Real":
                            obj2 = num3 / Convert.ToDecimal(right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}/{1})", left.Type, right.Type));
                    }
                    break;
                }
                default:
                    throw new NotSupportedException(string.Format("Not supported lvalue type ({0}/{1})", left.Type, right.Type));
            }
            return new ValueEvalResult(obj2, string.Empty);
        }

        /// <summary>
        /// Handles "%" for integer and Real operands. The remainder takes the sign of the left
        /// operand.
        /// </summary>
        private ValueEvalResult Mod(ValueEvalResult left, ValueEvalResult right)
        {
            object obj2;
            string type = left.Type;
            switch (type)
            {
                case "Integer":
                case "Int64":
                case "Int16":
                {
                    long num = Convert.ToInt64(left.Value);
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            // With C# remainder semantics, -7 % 3 gives -1 and 7 % -3 gives 1.
                            obj2 = num % Convert.ToInt64(right.Value);
                            break;

                        case "Real":
                            obj2 = Convert.ToDecimal(num) % Convert.ToDecimal(right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}%{1})", left.Type, right.Type));
                    }
                    break;
                }
                case "Real":
                {
                    decimal num3 = Convert.ToDecimal(left.Value);
                    switch (right.Type)
                    {
                        case "Integer":
                        case "Int64":
                        case "Int16":
                            obj2 = num3 % Convert.ToInt64(right.Value);
                            break;

                        case "Real":
                            obj2 = num3 % Convert.ToDecimal(right.Value);
                            break;

                        default:
                            throw new NotSupportedException(string.Format("Not supported rvalue type ({0}%{1})", left.Type, right.Type));
                    }
                    break;
                }
                default:
                    throw new NotSupportedException(string.Format("Not supported lvalue type ({0}%{1})", left.Type, right.Type));
            }
            return new ValueEvalResult(obj2, string.Empty);
        }

        /// <summary>
        /// Compares two values by first choosing a common numeric or string form from the two type
        /// names, then maps the sign of CompareTo onto the requested operator.
        /// </summary>
        private ValueEvalResult CompareTo(ValueEvalResult left, ValueEvalResult right, Operation op)
        {
            bool flag;
            int num;
            string type2 = left.Type;
            string type3 = right.Type;
            // The checks run from widest to narrowest: Real, then Int64, then Integer, then Int16,
            // then String. The first type that appears on either side decides the conversion, so
            // Integer vs Real compares as decimal and Int16 vs Int64 compares as long.
            if (type2.Equals("Real") || right.Type.Equals("Real"))
            {
                num = Convert.ToDecimal(left.Value).CompareTo(Convert.ToDecimal(right.Value));
            }
            else if (type2.Equals("Int64") || type3.Equals("Int64"))
            {
                num = Convert.ToInt64(left.Value).CompareTo(Convert.ToInt64(right.Value));
            }
            else if (type2.Equals("Integer") || type3.Equals("Integer"))
            {
                num = Convert.ToInt32(left.Value).CompareTo(Convert.ToInt32(right.Value));
            }
            else if (type2.Equals("Int16") || type3.Equals("Int16"))
            {
                num = Convert.ToInt16(left.Value).CompareTo(Convert.ToInt16(right.Value));
            }
            else if (type2.Equals("String") || type3.Equals("String"))
            {
                // Both values are compared as text with string.CompareTo, which is
                // culture-sensitive.
                num = left.Value.ToString().CompareTo(right.Value.ToString());
            }
            else
            {
                // If no numeric or string type matches, for example for two dates or two bools,
                // the left value must implement IComparable.
                num = ((IComparable) left.Value).CompareTo(right.Value);
            }
            // The comparison result is only used for its sign, so -5 and -1 both satisfy LT.
            switch (op)
            {
                case Operation.LT:
                    flag = num < 0;
                    break;

                case Operation.LTE:
                    flag = num <= 0;
                    break;

                case Operation.GT:
                    flag = num > 0;
                    break;

                case Operation.GTE:
                    flag = num >= 0;
                    break;

                case Operation.EQUAL:
                    flag = num == 0;
                    break;

                case Operation.NOTEQUAL:
                    flag = num != 0;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("op");
            }
            return new ValueEvalResult(flag, BOOLEAN_TYPE);
        }

        /// <summary>
        /// Public entry point: it computes the result type, runs the matching operation and returns
        /// a value whose Type is that computed type.
        /// </summary>
        public ValueEvalResult Invoke(Operation op, ValueEvalResult left, ValueEvalResult right)
        {
            // This call runs first and throws NotSupportedException for type pairs that the table
            // rejects, so the value methods below are only reached for supported pairs.
            string returnType = this._operationType.EvaluateType(op, left.Type, right.Type);
            ValueEvalResult result;
            switch (op)
            {
                case Operation.ADD:
                    result = this.Add(left, right);
                    break;

                case Operation.SUB:
                    result = this.Sub(left, right);
                    break;

                case Operation.MUL:
                    result = this.Mul(left, right);
                    break;

                case Operation.DIV:
                    result = this.Div(left, right);
                    break;

                case Operation.MOD:
                    result = this.Mod(left, right);
                    break;

                case Operation.LT:
                case Operation.LTE:
                case Operation.GT:
                case Operation.GTE:
                case Operation.EQUAL:
                case Operation.NOTEQUAL:
                    result = this.CompareTo(left, right, op);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("op");
            }
            // Overwrites the empty or BOOLEAN_TYPE type set by the helper, so the caller always
            // sees the evaluator's type name.
            result.Type = returnType;
            return result;
        }
    }
}
