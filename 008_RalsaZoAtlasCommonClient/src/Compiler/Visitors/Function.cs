/*
 * Base class and registry for the named functions that expressions can call. The static
 * constructor builds a case-insensitive dictionary keyed by each function's Name and registers
 * twenty built-in functions, and callers look functions up in it by name. Subclasses supply Invoke
 * for evaluation, a fixed return type, optional argument checks, and the Name, Usage and
 * Description texts. EvaluateTypeVisitor calls TypeCheckArguments and then GetReturnType(list).
 */
namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    using System;
    using System.Collections.Generic;

    public abstract class Function
    {
        /// <summary>
        /// Keyed by Name and compared with InvariantCultureIgnoreCase, so two functions whose names
        /// differ only by case cannot both be registered.
        /// </summary>
        public static readonly Dictionary<string, Function> Functions;

        /// <summary>
        /// Runs once, on first use of Function. If any function's constructor or Name throws, the
        /// type initializer fails and Function cannot be used at all.
        /// </summary>
        static Function()
        {
            Functions = new Dictionary<string, Function>(StringComparer.InvariantCultureIgnoreCase);
            RegisterFunction(new TodayFunction());
            RegisterFunction(new DateFunction());
            RegisterFunction(new IfFunction());
            RegisterFunction(new FmtFunction());
            RegisterFunction(new InfoFunction());
            RegisterFunction(new DayFunction());
            RegisterFunction(new MonthFunction());
            RegisterFunction(new YearFunction());
            RegisterFunction(new AndFunction());
            RegisterFunction(new OrFunction());
            RegisterFunction(new NotFunction());
            RegisterFunction(new RandFunction());
            RegisterFunction(new AbsFunction());
            RegisterFunction(new LeftFunction());
            RegisterFunction(new RightFunction());
            RegisterFunction(new MidFunction());
            RegisterFunction(new LenFunction());
            RegisterFunction(new TrimFunction());
            RegisterFunction(new UpperFunction());
            RegisterFunction(new LowerFunction());
        }

        protected Function()
        {
        }

        public abstract ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode);
        private static void RegisterFunction(Function function)
        {
            // Dictionary.Add throws ArgumentException on a repeated name, so every registered Name
            // must be unique without regard to case.
            Functions.Add(function.Name, function);
        }

        protected abstract string GetReturnType();
        /// <summary>
        /// By default the return type ignores the argument types; a subclass can override this when
        /// its result type depends on its arguments.
        /// </summary>
        public virtual string GetReturnType(List<string> argTypes)
        {
            return this.GetReturnType();
        }

        public override string ToString()
        {
            return (this.Name + "()");
        }

        /// <summary>
        /// Accepts any arguments unless a subclass overrides it.
        /// </summary>
        public virtual void TypeCheckArguments(List<string> argTypes)
        {
        }

        /// <summary>
        /// Builds the message from the subclass's Usage text, for example "Expected usage:
        /// date(year, month, day)".
        /// </summary>
        protected string GetUsageError()
        {
            return ("Expected usage: " + this.Usage);
        }

        public abstract string Name { get; }

        public abstract string Usage { get; }

        public abstract string Description { get; }
    }
}
