/*
 * Built-in formula functions, one class per function, each overriding Name, Invoke, GetReturnType,
 * Usage and Description of Function. During evaluation, Invoke receives the ValueEvaluator and the
 * call's AST node. It evaluates the argument children itself through visitor.VisitNode and wraps
 * the outcome in a ValueEvalResult carrying a type-name string such as "Integer", "String" or
 * "BOOL". Classes that override TypeCheckArguments validate a list of argument type names and
 * throw with GetUsageError on a mismatch. Most Invoke methods do no count check of their own and
 * index the children directly. The typed GetReturnType(argTypes) lets if and abs report a type
 * taken from their arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
class MonthFunction : Function
{
    public override string Name => "month";
    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        // Invoke does not check the argument count, so a call with no children fails at
        // Children[0]. Convert.ToDateTime turns a null value into DateTime.MinValue, which gives
        // month 1. It parses a string with the current culture and throws FormatException on an
        // empty one, which is what ValueEvaluator produces for an empty DateTime column. A
        // DateTime value in March gives 3.
        return new ValueEvalResult(Convert.ToDateTime(visitor.VisitNode(functionNode.Children[0]).Value).Month, GetReturnType());
    }

    protected override string GetReturnType() => "Integer";


    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 1)
            throw new Exception(GetUsageError());
        foreach (var type in argTypes)
        {
            // Only the type names "Date" and "DateTime" pass, so a "String" argument holding date
            // text is rejected here even though Convert.ToDateTime in Invoke could parse it.
            if (type != "Date" && type != "DateTime")
                throw new Exception(GetUsageError());
        }
    }

    public override string Usage => "month(date)";
    public override string Description => "Returns the month from a date";
}

class YearFunction : Function
{
    public override string Name => "year";
    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        // Same conversion as month, so a null argument becomes DateTime.MinValue and yields year
        // 1, and an empty string throws FormatException.
        return new ValueEvalResult(Convert.ToDateTime(visitor.VisitNode(functionNode.Children[0]).Value).Year, GetReturnType());
    }

    protected override string GetReturnType() => "Integer";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 1)
            throw new Exception(GetUsageError());
        foreach (var type in argTypes)
        {
            if (type != "Date" && type != "DateTime")
                throw new Exception(GetUsageError());
        }
    }
    public override string Usage => "year(date)";
    public override string Description => "Returns the year from a date";
}


class FmtFunction : Function
{
    public override string Name => "fmt";
    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {

        // Zero arguments throw the usage error; this class does not override TypeCheckArguments,
        // and any nonzero count reaches string.Format.
        if (functionNode.Children.Count > 0)
        {
            // The first argument is the composite format string, and a null value there throws
            // NullReferenceException from ToString.
            string txt = visitor.VisitNode(functionNode.Children[0]).Value.ToString();
            // The remaining arguments are evaluated left to right and passed unformatted, so
            // fmt("{0}/{1}", 3, "x") yields "3/x". A placeholder index at or beyond the number of
            // extra arguments makes string.Format throw FormatException.
            object[] objs = functionNode.Children.Skip(1).Select(arg =>
            {
                return visitor.VisitNode(arg).Value;
            }).ToArray();

            return new ValueEvalResult(string.Format(txt, objs), GetReturnType());
        }
        else
        {
            throw new Exception(GetUsageError());
        }
    }
    protected override string GetReturnType() => "String";

    public override string Usage => "fmt(format, arg0, arg1,...)";
    public override string Description => "Replaces a formatted text.";
}

class TodayFunction : Function
{
    public override string Name => "today";
    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        // DateTime.Now keeps the local time of day, so the "DateTime" result is the current
        // timestamp rather than midnight.
        return new ValueEvalResult(DateTime.Now, GetReturnType());
    }
    protected override string GetReturnType() => "DateTime";

    public override string Usage => "today()";
    public override string Description => "Returns the current date.";
}

class InfoFunction : Function
{
    public override string Name => "info";
    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        string info;
        // Exactly one argument looks up that name after lowercasing it. Zero, or two or more,
        // arguments fall through to listing every entry in Function.Functions.
        if (functionNode.Children.Count == 1)
        {
            // A null argument becomes the empty name and ends up in the "does not exist" message.
            var fnname = (visitor.VisitNode(functionNode.Children[0]).Value ?? "").ToString();

            Function fn;
            Function.Functions.TryGetValue(fnname.ToLowerInvariant(), out fn);
            if (fn != null)
                info = FormatFunction(fn);
            else
                info = string.Format("Function '{0}' does not exist", fnname);
        }
        else
        {
            // Entries follow the dictionary's enumeration order and are separated by a blank line
            // made of two CRLF pairs.
            var result = Function.Functions.Values.Select(FormatFunction);
            info = string.Join("\r\n\r\n", result);

        }

        return new ValueEvalResult(info, GetReturnType());
    }

    private static string FormatFunction(Function f)
    {
        return string.Format("Name: {0}\r\nUsage: {1}\r\nDescription: {2}", f.Name, f.Usage, f.Description);
    }

    protected override string GetReturnType() => "String";

    public override string Usage => "info([optional]function_name)";
    public override string Description => "Returns information for a function, or if not specified, all supported functions.";
}


class IfFunction : Function
{
    public override string Name => "if";
    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        // The count is enforced here as well as in TypeCheckArguments, because the three children
        // are indexed directly below.
        if (functionNode.Children.Count != 3)
            throw new Exception(GetUsageError());

        var conditionNode = functionNode.Children[0];
        var trueNode = functionNode.Children[1];
        var falseNode = functionNode.Children[2];

        // Only the chosen branch is evaluated, so work or errors in the other branch never happen.
        // The branch's ValueEvalResult is returned as is, keeping its own value and type.
        var condition = Convert.ToBoolean(visitor.VisitNode(conditionNode).Value);
        if (condition)
        {
            return visitor.VisitNode(trueNode);
        }
        return visitor.VisitNode(falseNode);

    }

    /// <summary>
    /// The parameterless form is a fixed fallback. The typed overload below reports the true
    /// branch's type, which TypeCheckArguments requires to equal the false branch's type.
    /// </summary>
    protected override string GetReturnType() => "String";
    public override string GetReturnType(List<string> argTypes) => argTypes[1];

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 3)
            throw new Exception(GetUsageError());

        // The condition's type name must be exactly "BOOL", as produced by bool literals and by
        // and, or and not.
        if (argTypes[0] != "BOOL")
            throw new Exception("IF: condition argument must be conditional, but was " + argTypes[0]);

        // Type names are compared exactly, so if(c, 1, 2.5) with an "Integer" branch and a "Real"
        // branch is rejected.
        if (!argTypes[1].Equals(argTypes[2]))
            throw new Exception("IF: the true/false statements must return the same type");
    }

    public override string Usage => "if(condition, true_value, false_value)";
    public override string Description => "Checks whether a condition is met, and returns one value if TRUE, and another if FALSE";
}

class AndFunction : Function
{
    public override string Name => "and";
    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        if (functionNode.Children.Count < 2)
            throw new Exception(GetUsageError());

        // This short-circuits: arguments are evaluated in order and the loop stops at the first
        // false, so and(false, x) never evaluates x. Convert.ToBoolean turns null into false,
        // parses "True"/"False" strings and treats nonzero numbers as true.
        foreach (var argNode in functionNode.Children)
        {
            var arg = Convert.ToBoolean(visitor.VisitNode(argNode).Value);
            if (!arg)
                return new ValueEvalResult(false, "BOOL");
        }
        return new ValueEvalResult(true, "BOOL");
    }

    protected override string GetReturnType() => "BOOL";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count < 2)
            throw new Exception(GetUsageError());

        // Every argument must carry the type name "BOOL", and the error message numbers arguments
        // from 1.
        for (int i = 0; i < argTypes.Count; i++)
        {
            var arg = argTypes[i];
            if (!arg.Equals("BOOL"))
                throw new Exception(string.Format("Expected argument {0} to be a condition, but was {1}", i + 1, arg));
        }

    }

    public override string Usage => "and(condition1, condition2,...)";
    public override string Description => "Returns true only if all conditions are true";
}

class OrFunction : Function
{
    public override string Name => "or";
    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        if (functionNode.Children.Count < 2)
            throw new Exception(GetUsageError());

        // Mirrors and: the loop stops at the first true argument, so or(true, x) never evaluates
        // x. If every argument is false, the result is false.
        foreach (var argNode in functionNode.Children)
        {
            var arg = Convert.ToBoolean(visitor.VisitNode(argNode).Value);
            if (arg)
                return new ValueEvalResult(true, "BOOL");
        }
        return new ValueEvalResult(false, "BOOL");
    }

    protected override string GetReturnType() => "BOOL";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count < 2)
            throw new Exception(GetUsageError());

        for (int i = 0; i < argTypes.Count; i++)
        {
            var arg = argTypes[i];
            if (!arg.Equals("BOOL"))
                throw new Exception(string.Format("Expected argument {0} to be a condition, but was {1}", i + 1, arg));
        }

    }
    public override string Usage => "or(condition1, condition1,...)";
    public override string Description => "Returns true if one or more condition is true.";
}

class NotFunction : Function
{
    public override string Name => "not";

    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        if (functionNode.Children.Count != 1)
            throw new Exception(GetUsageError());

        // Convert.ToBoolean turns a null value into false, so not of a null column value yields
        // true.
        return new ValueEvalResult(!Convert.ToBoolean(visitor.VisitNode(functionNode.Children[0]).Value), "BOOL");
    }

    protected override string GetReturnType() => "BOOL";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 1)
            throw new Exception(GetUsageError());

        for (int i = 0; i < argTypes.Count; i++)
        {
            var arg = argTypes[i];
            if (!arg.Equals("BOOL"))
                throw new Exception(string.Format("Expected argument {0} to be a condition, but was {1}", i + 1, arg));
        }

    }
    public override string Usage => "not(condition)";
    public override string Description => "Changes FALSE to TRUE, or TRUE to FALSE";
}


class RandFunction : Function
{
    /// <summary>
    /// One generator per instance is reused on every call, so successive rand() calls on the same
    /// instance continue one sequence.
    /// </summary>
    private Random _rand;

    internal RandFunction()
    {
        // The long tick count is cast to int in the default unchecked context, keeping only its
        // low 32 bits, so the seed depends on the creation time.
        _rand = new Random((int)DateTime.Now.Ticks);
    }
    public override string Name => "rand";

    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        // NextDouble returns a value from 0.0 inclusive up to but not including 1.0.
        return new ValueEvalResult(_rand.NextDouble(), GetReturnType());
    }

    protected override string GetReturnType() => "Real";

    public override string Usage => "rand()";
    public override string Description => "Returns a random real number between 0.0 and 1.0";
}

class AbsFunction : Function
{
    public override string Name => "abs";

    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        var evalNode = visitor.VisitNode(functionNode.Children[0]);
        // The value is converted to decimal and stays decimal while the argument's type name is
        // kept, so abs(-3) returns 3m labelled "Integer". A double outside decimal's range makes
        // Convert.ToDecimal throw OverflowException.
        return new ValueEvalResult(Math.Abs(Convert.ToDecimal(evalNode.Value)), evalNode.Type);
    }

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 1)
            throw new Exception(GetUsageError());

        foreach (var type in argTypes)
        {
            // Only these four numeric type names pass; any other name, "Date" included, throws the
            // usage error.
            if (type != "Real" && type != "Int64" && type != "Int16" && type != "Integer")
                throw new Exception(GetUsageError());
        }
    }

    public override string Usage => "abs(value)";
    public override string Description => "Returns the absolute value of a number";

    protected override string GetReturnType() => "Real";

    /// <summary>
    /// Reports the argument's type, matching the Type that Invoke copies from the evaluated
    /// argument.
    /// </summary>
    public override string GetReturnType(List<string> argTypes) => argTypes.First();
}


class LeftFunction : Function
{
    public override string Name => "left";

    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        var text = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
        var evaluated = text;

        // A null or empty text returns "" without evaluating the count argument at all.
        if (!string.IsNullOrEmpty(text))
        {
            // Convert.ToInt32 rounds a fractional count to the nearest even integer, so 2.5
            // becomes 2.
            var numChars = Convert.ToInt32(visitor.VisitNode(functionNode.Children[1]).Value);
            // A count at or above the length returns the whole text: left("abc", 5) is "abc",
            // while left("abcdef", 3) is "abc" too. A negative count makes Substring throw
            // ArgumentOutOfRangeException.
            if (numChars < text.Length)
            {
                evaluated = text.Substring(0, numChars);
            }
        }

        return new ValueEvalResult(evaluated, GetReturnType());
    }

    protected override string GetReturnType() => "String";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 2)
            throw new Exception(GetUsageError());

        // Only the count's type is checked. The text argument may be of any type and is turned
        // into a string with ToString in Invoke.
        if (!RalsaZo.Atlas.Common.PCL.TypeUtil.IsNumeric(argTypes[1]))
            throw new Exception(GetUsageError());

    }

    public override string Usage => "left(text, numchars)";
    public override string Description => "Returns the specified number of characters from the start of the string.";
}

class RightFunction : Function
{
    public override string Name => "right";

    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        var text = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
        var evaluated = text;

        if (!string.IsNullOrEmpty(text))
        {
            evaluated = text;
            var numChars = Convert.ToInt32(visitor.VisitNode(functionNode.Children[1]).Value);
            if (numChars < text.Length)
            {
                // The start is the length minus the count: right("abcdef", 2) starts at 6 - 2 = 4
                // and gives "ef". A negative count puts the start past the end, and Substring
                // throws.
                var startChar = text.Length - numChars;
                evaluated = text.Substring(startChar);
            }
        }

        return new ValueEvalResult(evaluated, GetReturnType());
    }

    protected override string GetReturnType() => "String";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 2)
            throw new Exception(GetUsageError());

        if (!RalsaZo.Atlas.Common.PCL.TypeUtil.IsNumeric(argTypes[1]))
            throw new Exception(GetUsageError());
    }

    public override string Usage => "right(text, numchars)";
    public override string Description => "Returns the specified number of characters from the end of the string.";
}


class MidFunction : Function
{
    public override string Name => "mid";

    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        var text = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
        var evaluated = text;

        if (!string.IsNullOrEmpty(text))
        {
            // startpos is 1-based and is shifted to a 0-based index. A start outside 1..length
            // leaves the whole text unchanged rather than returning an empty string.
            var startChar = Convert.ToInt32(visitor.VisitNode(functionNode.Children[1]).Value) - 1;
            if (startChar >= 0 && startChar < text.Length)
            {
                // The count is clamped to the characters left after the start. mid("abcdef", 5,
                // 10) gives startChar 4 and numChar min(10, 2) = 2, returning "ef"; mid("abcdef",
                // 2, 3) returns "bcd". A negative count still passes the check below and makes
                // Substring throw.
                var numChar = Math.Min(Convert.ToInt32(visitor.VisitNode(functionNode.Children[2]).Value), text.Length - startChar);
                if ((startChar + numChar) <= text.Length)
                {
                    evaluated = text.Substring(startChar, numChar);
                }
            }
        }

        return new ValueEvalResult(evaluated, GetReturnType());
    }

    protected override string GetReturnType() => "String";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 3)
            throw new Exception(GetUsageError());

        // Both position arguments must be numeric type names; the text argument's type is not
        // checked.
        if (!RalsaZo.Atlas.Common.PCL.TypeUtil.IsNumeric(argTypes[1]))
            throw new Exception(GetUsageError());

        if (!RalsaZo.Atlas.Common.PCL.TypeUtil.IsNumeric(argTypes[2]))
            throw new Exception(GetUsageError());

    }

    public override string Usage => "mid(text, startpos, numchars)";
    public override string Description => "Returns the specified number of characters from the specified start position of a string.";
}


class LenFunction : Function
{
    public override string Name => "len";

    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        // Any argument type is measured through its ToString text, and null counts as the empty
        // string, giving 0.
        var text = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
        return new ValueEvalResult(text.Length, GetReturnType());
    }

    protected override string GetReturnType() => "Integer";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 1)
            throw new Exception(GetUsageError());
    }
    public override string Usage => "len(text)";
    public override string Description => "Returns the length of the string.";
}


class TrimFunction : Function
{
    public override string Name => "trim";

    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        var text = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
        // string.Trim removes leading and trailing whitespace of any kind; whitespace inside the
        // text is kept.
        return new ValueEvalResult(text.Trim(), GetReturnType());
    }

    protected override string GetReturnType() => "String";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 1)
            throw new Exception(GetUsageError());
    }

    public override string Usage => "trim(text)";
    public override string Description => "Removes all spaces from the text except for spaces between words";
}

class UpperFunction : Function
{
    public override string Name => "upper";

    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        var text = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
        // The invariant culture makes the result independent of the current culture's casing
        // rules.
        return new ValueEvalResult(text.ToUpperInvariant(), GetReturnType());
    }

    protected override string GetReturnType() => "String";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 1)
            throw new Exception(GetUsageError());
    }

    public override string Usage => "upper(text)";
    public override string Description => "Converts all letters to uppercase";
}
class LowerFunction : Function
{
    public override string Name => "lower";

    public override ValueEvalResult Invoke(ValueEvaluator visitor, AstNode functionNode)
    {
        var text = (visitor.VisitNode(functionNode.Children[0]).Value ?? string.Empty).ToString();
        // Lowercases with invariant culture rules, like upper, and a null value yields "".
        return new ValueEvalResult(text.ToLowerInvariant(), GetReturnType());
    }

    protected override string GetReturnType() => "String";

    public override void TypeCheckArguments(List<string> argTypes)
    {
        if (argTypes.Count != 1)
            throw new Exception("LOWER: expects (text)");
    }

    public override string Usage => "lower(text)";
    public override string Description => "Converts all letters to lowercase.";
}
}
