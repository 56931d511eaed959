/*
 * Implements the "day" expression function, which returns the day of the month of a date.
 * TypeCheckArguments accepts exactly one "Date" or "DateTime" argument. Invoke evaluates that
 * argument with the visitor and reads the Day of the resulting DateTime.
 */
namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    using System;
    using System.Collections.Generic;

    internal class DayFunction : Function
    {
        public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
        {
            // Only the first child is read and the count is not checked here, so Invoke relies on
            // TypeCheckArguments having run first. Convert.ToDateTime also accepts a value that is
            // not already a DateTime.
            return new ValueEvalResult(Convert.ToDateTime(visitor.VisitNode(functionNode.Children[0]).Value).Day, this.GetReturnType());
        }

        protected override string GetReturnType()
        {
            return "Integer";
        }

        public override void TypeCheckArguments(List<string> argTypes)
        {
            if (argTypes.Count != 1)
            {
                throw new Exception(base.GetUsageError());
            }
            // Each argument must be a date type; any other type gets the generic usage message
            // rather than a message naming the type.
            foreach (string str in argTypes)
            {
                if ((str != "Date") && (str != "DateTime"))
                {
                    throw new Exception(base.GetUsageError());
                }
            }
        }

        public override string Name
        {
            get
            {
                return "day";
            }
        }

        public override string Usage
        {
            get
            {
                return "day(date)";
            }
        }

        public override string Description
        {
            get
            {
                return "Returns the day of the month from a date.";
            }
        }
    }
}
