/*
 * Implements the "date" expression function, which builds a date from three numeric arguments
 * given as year, month and day. TypeCheckArguments checks the argument count and that each
 * argument is numeric before evaluation. Invoke evaluates each argument through the supplied
 * visitor, converts it to int and builds a DateTime. An impossible date is reported as a plain
 * Exception.
 */
namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class DateFunction : Function
    {
        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            int[] numArray;
            int num;
            int num2;
            int num3;
            // The count is checked again here, so Invoke fails cleanly even when it is called
            // without a prior type check.
            if (functionNode.Children.Count != 3)
            {
                    throw new Exception(this.GetUsageError());
            }
            // Each argument is evaluated in order and converted with Convert.ToInt32, so a Real
            // such as 2.5 rounds to 2 and 3.5 rounds to 4.
            numArray = (from sub in functionNode.Children select visitor.VisitNode(sub).Value into val select Convert.ToInt32(val)).ToArray();
            num = numArray[0];
            num2 = numArray[1];
            num3 = numArray[2];
            try
            {
                // The DateTime constructor throws for an out-of-range month or day, for example
                // month 13 or day 31 in a 30-day month; that exception is caught below.
                return new ValueEvalResult(new DateTime(num, num2, num3), this.GetReturnType());
            }
            catch
            {
                    throw new Exception(string.Format("date({0},{1},{2}): one or more invalid argument", num3, num2, num));
            }
        }

        protected override string GetReturnType()
        {
            return "Date";
        }

        public override void TypeCheckArguments(List<string> argTypes)
        {
            string str;
            if (argTypes.Count != 3)
            {
                    throw new Exception(this.GetUsageError());
            }
            for (int i = 0; i < argTypes.Count; i++)
            {
                str = argTypes[i];
                // Every numeric kind, including Real, is accepted; dates, strings and bools are
                // rejected, and the message gives the 1-based position of the argument.
                if ((((str != "Integer") && (str != "Int64")) && (str != "Int16")) && (str != "Real"))
                {
                        throw new Exception(string.Format("DATE: expects number, but was {0} at argument {1}", str, i + 1));
                }
            }
        }

        public override string Name
        {
            get
            {
                return "date";
            }
        }

        public override string Usage
        {
            get
            {
                return "date(year, month, day)";
            }
        }

        public override string Description
        {
            get
            {
                return "Creates a date object.";
            }
        }
    }
}
