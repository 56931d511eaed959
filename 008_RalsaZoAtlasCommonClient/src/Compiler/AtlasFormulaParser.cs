/*
 * Recursive-descent parser over shared cursor fields: every public entry point goes through Run,
 * which resets them and calls one grammar method, so one instance must not run two parses at once.
 * Expression descends through Binary by precedence (comparisons, + -, * / %) to Unary and Primary.
 * Variable serves both InnerFormat and Primary, so column references and %(...) behave alike in
 * text and expressions. Syntax errors go through Fail as FormatException, which Run rethrows or
 * turns into null plus ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace RalsaZo.Atlas.CommonClient.Compiler
{
    /// <summary>
    /// Parser of calculated-column formulas. A raw formula is either a text formula in single
    /// quotes or an expression.
    /// Text: literal characters with embedded column variables @[Cn] or {?n} (label) and %[Cn] or
    /// {#n} (value) and nested expressions %(expression), each optionally followed by {format}, and
    /// column values [Cn] or [#n]; parsed into a FormatExpressionNode whose format has a
    /// placeholder per variable.
    /// Expression: numbers, "strings" ("" escapes a quote), true/false, the column values,
    /// variables and nested expressions above, name(args), fmt"format"(args), unary minus,
    /// * / %, + -, comparisons &lt; &lt;= &gt; &gt;= = != and parentheses.
    /// Node ranges are inclusive indices into the parsed text, with the given offset.
    /// </summary>
    public class AtlasFormulaParser
    {
        /// <summary>
        /// Anchored by \G, so matching never skips ahead. An @ or % before [Cn] gives a variable
        /// with that op; a bare [Cn] or [#n] has no op and is a plain value; {?n} or {#n} is a
        /// variable with op ? or # whose name keeps the braces.
        /// </summary>
        private static readonly Regex ColumnRegex = new Regex(@"\G(?:(?<op>[@%])(?<name>\[C\d+\])|(?<name>\[[C#]\d+\])|(?<name>\{(?<op>[#?])\d+\}))", RegexOptions.Compiled);
        /// <summary>
        /// Digits with an optional fraction: "12." matches, ".5" does not, and there is no sign
        /// because minus is handled by Unary.
        /// </summary>
        private static readonly Regex NumberRegex = new Regex(@"\G\d+(\.\d*)?", RegexOptions.Compiled);
        private static readonly Regex NameRegex = new Regex(@"\G[A-Za-z_][A-Za-z0-9_]*", RegexOptions.Compiled);

        /// <summary>
        /// The parse window: _end is exclusive and, for a quoted text formula, is moved back by one
        /// so the closing quote is never read; _offset only shifts reported positions and node
        /// ranges.
        /// </summary>
        private string _text;
        private int _pos;
        private int _end;
        private int _offset;

        /// <summary>
        /// When true (the default) a syntax error throws a FormatException; otherwise the parse
        /// methods return null and leave the message in ErrorMessage.
        /// </summary>
        public bool IsRaiseException { get; set; } = true;

        public string ErrorMessage { get; private set; }

        public AstNode Parse(string formula)
        {
            return Run(formula, 0, () =>
            {
                // A formula is text only with two or more characters and a quote at both ends; "'"
                // alone or "'abc" goes to Expression and fails there. For "'A %[C1]'" parsing
                // covers indices 1 to 7, and Run's trailing check uses the shortened _end.
                if (_end < 2 || _text[0] != '\'' || _text[_end - 1] != '\'') return Expression();
                _pos = 1;
                _end--;
                return InnerFormat();
            });
        }

        public AstNode ParseValueFormula(string formula)
        {
            return ParseExpression(formula, 0);
        }

        public AstNode ParseInnerFormat(string formula, int offset)
        {
            return Run(formula, offset, InnerFormat);
        }

        public AstNode ParseNestedExpression(string formula, int offset)
        {
            return ParseExpression(formula, offset);
        }

        public AstNode ParseExpression(string formula, int offset)
        {
            return Run(formula, offset, Expression);
        }

        private AstNode Run(string formula, int offset, Func<AstNode> parse)
        {
            _text = formula ?? string.Empty;
            _pos = 0;
            _end = _text.Length;
            _offset = offset;
            ErrorMessage = null;
            try
            {
                var node = parse();
                SkipSpaces();
                // Leftover non-blank text is an error: for "1 2" Expression stops after 1, and
                // this reports "Error at position 3: unexpected '2'".
                if (_pos < _end) Fail("unexpected '" + _text[_pos] + "'");
                return node;
            }
            catch (FormatException ex)
            {
                ErrorMessage = ex.Message;
                if (IsRaiseException) throw;
                return null;
            }
        }

        private void Fail(string message)
        {
            throw new FormatException(string.Format("Error at position {0}: {1}", _pos + _offset + 1, message));
        }

        private T Ranged<T>(T node, int start) where T : AstNode
        {
            // The end is inclusive (_pos - 1), so this must be called right after the node's last
            // character is consumed; a number "42" at index 0 gets Range(0, 1, offset).
            node.Range = new Range(start, _pos - 1, _offset);
            return node;
        }

        private AstNode InnerFormat()
        {
            int start = _pos;
            var format = new StringBuilder();
            var args = new List<AstNode>();
            while (_pos < _end)
            {
                var node = Variable();
                if (node != null)
                {
                    // Each variable becomes an indexed placeholder and literal braces are doubled,
                    // giving a composite format string: "Sum {x} %[C1]" yields "Sum {{x}} {0}"
                    // with one argument.
                    format.Append('{').Append(args.Count).Append('}');
                    args.Add(node);
                    continue;
                }
                char c = _text[_pos++];
                format.Append(c == '{' ? "{{" : c == '}' ? "}}" : c.ToString());
            }
            return Ranged(new FormatExpressionNode(format.ToString(), args), start);
        }

        /// <summary>
        /// A column reference or nested expression at the current position, with its {format};
        /// null when there is none.
        /// </summary>
        private AstNode Variable()
        {
            int start = _pos;
            AstNode node;
            if (Peek("%("))
            {
                _pos += 2;
                var nested = new NestedExpressionNode();
                nested.AddChild(Expression());
                Expect(")");
                node = Ranged(nested, start);
            }
            else
            {
                var match = ColumnRegex.Match(_text, _pos);
                if (!match.Success || match.Index + match.Length > _end) return null;
                _pos += match.Length;
                var op = match.Groups["op"].Value;
                // Values take no {format}: in a text formula "[C1]{0.0}" leaves "{0.0}" as literal
                // text with doubled braces, and in an expression the '{' is unexpected.
                if (op.Length == 0) return Ranged(new ColumnValueNode(match.Groups["name"].Value), start);
                node = Ranged(new ColumnVariableNode(op, match.Groups["name"].Value), start);
            }

            // The format must follow with no space and runs to the first '}', without nesting or
            // escapes; "%[C2]{N2}" gives CustomFormatNode(variable, "N2"), whose range starts at
            // the '{'.
            if (_pos >= _end || _text[_pos] != '{') return node;
            int close = _text.IndexOf('}', _pos);
            if (close < 0 || close >= _end) Fail("'}' expected");
            int formatStart = _pos;
            var format = _text.Substring(_pos + 1, close - _pos - 1);
            _pos = close + 1;
            return Ranged(new CustomFormatNode(node, format), formatStart);
        }

        private AstNode Expression()
        {
            // Array.Find takes the first operator that matches, so the two-character ones come
            // before < and >; otherwise "a<=b" would take '<' and then fail at '='.
            return Binary(Additive, "<=", ">=", "!=", "<", ">", "=");
        }

        private AstNode Additive()
        {
            return Binary(Term, "+", "-");
        }

        private AstNode Term()
        {
            return Binary(Unary, "*", "/", "%");
        }

        /// <summary>
        /// Left-associative: "8-3-2" builds (8-3)-2, and each new node's range starts at the
        /// leftmost operand.
        /// </summary>
        private AstNode Binary(Func<AstNode> operand, params string[] operators)
        {
            SkipSpaces();
            int start = _pos;
            var left = operand();
            while (true)
            {
                SkipSpaces();
                var op = Array.Find(operators, Peek);
                if (op == null) return left;
                _pos += op.Length;
                var node = new BinaryOperationNode(op);
                node.AddChild(left);
                node.AddChild(operand());
                left = Ranged(node, start);
            }
        }

        private AstNode Unary()
        {
            SkipSpaces();
            int start = _pos;
            if (!Peek("-")) return Primary();
            _pos++;
            return Ranged(new UnaryNode(Unary(), "-"), start);
        }

        private AstNode Primary()
        {
            SkipSpaces();
            int start = _pos;
            if (_pos >= _end)
            {
                // An empty or blank formula is an empty format with no arguments.
                if (string.IsNullOrWhiteSpace(_text)) return Ranged(new FormatExpressionNode(string.Empty, new AstNode[0]), start);
                // The blank check is on the whole text, so "1 +" still fails here with "unexpected
                // end of formula".
                Fail("unexpected end of formula");
            }

            var node = Variable();
            if (node != null) return node;

            char c = _text[_pos];
            if (c == '(')
            {
                _pos++;
                node = Expression();
                Expect(")");
                return node;
            }
            if (c == '"') return Ranged(new StringNode(StringLiteral()), start);

            var match = NumberRegex.Match(_text, _pos);
            if (match.Success)
            {
                _pos += match.Length;
                return Ranged(new NumberNode(match.Value), start);
            }

            match = NameRegex.Match(_text, _pos);
            if (!match.Success) Fail("unexpected '" + c + "'");
            _pos += match.Length;
            var name = match.Value;
            // The quote must follow fmt directly, so "fmt (" is an ordinary call. The format is
            // used as written, without InnerFormat's brace doubling, e.g. fmt"{0:N2}"(%[C1]).
            if (name.Equals("fmt", StringComparison.OrdinalIgnoreCase) && Peek("\""))
            {
                var format = StringLiteral();
                return Ranged(new FormatExpressionNode(format, Arguments()), start);
            }
            SkipSpaces();
            // A bare name is allowed only as true or false in any case, kept as written; any other
            // name needs '(', with spaces allowed before it.
            if (!Peek("("))
            {
                if (name.Equals("true", StringComparison.OrdinalIgnoreCase) || name.Equals("false", StringComparison.OrdinalIgnoreCase))
                    return Ranged(new BoolNode(name), start);
                Fail("'(' expected after '" + name + "'");
            }
            var call = new FuncCallNode { Name = name };
            foreach (var arg in Arguments()) call.AddChild(arg);
            return Ranged(call, start);
        }

        private List<AstNode> Arguments()
        {
            SkipSpaces();
            Expect("(");
            var args = new List<AstNode>();
            SkipSpaces();
            if (Peek(")"))
            {
                _pos++;
                return args;
            }
            // A comma must be followed by another argument: "f(1,)" fails in Primary with
            // "unexpected ')'".
            while (true)
            {
                args.Add(Expression());
                SkipSpaces();
                if (!Peek(",")) break;
                _pos++;
            }
            Expect(")");
            return args;
        }

        private string StringLiteral()
        {
            var value = new StringBuilder();
            // Skips the opening quote; a doubled quote inside adds one quote, so "a""b" yields
            // a"b, and a missing closing quote fails at the window end.
            _pos++;
            while (true)
            {
                if (_pos >= _end) Fail("'\"' expected");
                char c = _text[_pos++];
                if (c == '"')
                {
                    if (!Peek("\"")) return value.ToString();
                    _pos++;
                }
                value.Append(c);
            }
        }

        private void Expect(string token)
        {
            SkipSpaces();
            if (!Peek(token)) Fail("'" + token + "' expected");
            _pos += token.Length;
        }

        private bool Peek(string token)
        {
            return _pos + token.Length <= _end && string.CompareOrdinal(_text, _pos, token, 0, token.Length) == 0;
        }

        private void SkipSpaces()
        {
            while (_pos < _end && char.IsWhiteSpace(_text[_pos])) _pos++;
        }
    }
}
