using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace RalsaZo.Atlas.CommonClient.Compiler
{
    /// <summary>
    /// Base of the expression tree. Children can only be added through AddChild, which also sets
    /// Parent.
    /// </summary>
    public abstract class AstNode
    {
        private readonly List<AstNode> _children;
        private readonly ReadOnlyCollection<AstNode> _readonlyChildren;

        /// <summary>
        /// Gets or sets the parent tree node
        /// </summary>
        public AstNode Parent { get; set; }

        /// <summary>
        /// Initializes a new instance of the Compiler.AstNode class.
        /// </summary>
        protected AstNode()
        {
            _children = new List<AstNode>();
            _readonlyChildren = new ReadOnlyCollection<AstNode>(_children);
        }

        /// <summary>
        /// Gets the children nodes of the node
        /// </summary>
        public ReadOnlyCollection<AstNode> Children
        {
            get { return _readonlyChildren; }
        }

        /// <summary>
        /// Adds a child node to the node
        /// </summary>
        /// <param name="child">Node which to be a child of the node</param>
        public void AddChild(AstNode child)
        {
            // Null children are ignored silently, so a node may end up with fewer children than
            // expected.
            if (child != null)
            {
                _children.Add(child);
                child.Parent = this;
            }
        }

        /// <summary>
        /// Gets or sets the start and end column of the node.
        /// </summary>
        public Range Range { get; set; }

        /// <summary>
        /// Gets invariant culture used for dealing
        /// with number conversions.
        /// </summary>
        protected static CultureInfo Culture
        {
            get
            {
                return CultureInfo.InvariantCulture;
            }
        }
    }

    /// <summary>
    /// Binary operation node in the abstract syntax tree (eg. 2+2)
    /// </summary>
    public class BinaryOperationNode : AstNode
    {
        /// <summary>
        /// Initializes a new instance of the Compiler.BinaryOperationNode class.
        /// </summary>
        /// <param name="op">Binary operator</param>
        public BinaryOperationNode(string op)
        {
            // An unrecognized operator does not throw. It becomes Operation.Unknown, which later
            // stages must handle.
            switch (op)
            {
                case "+":
                    Operator = Operation.ADD;
                    break;
                case "-":
                    Operator = Operation.SUB;
                    break;
                case "*":
                    Operator = Operation.MUL;
                    break;
                case "/":
                    Operator = Operation.DIV;
                    break;
                case "%":
                    Operator = Operation.MOD;
                    break;
                case "<":
                    Operator = Operation.LT;
                    break;
                case "<=":
                    Operator = Operation.LTE;
                    break;
                case ">":
                    Operator = Operation.GT;
                    break;
                case ">=":
                    Operator = Operation.GTE;
                    break;
                case "=":
                    Operator = Operation.EQUAL;
                    break;
                case "!=":
                    Operator = Operation.NOTEQUAL;
                    break;
                default:
                    Operator = Operation.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Operation of the binary operation node (eg. Operation.Add, Operation.Subtract).
        /// </summary>
        public Operation Operator { get; private set; }

        /// <summary>
        /// Converts the binary operation into 
        /// its operation name
        /// </summary>
        /// <returns>
        /// A string that represents the operation of the node
        /// </returns>
        public override string ToString()
        {
            return Operator.ToString();
        }
    }

    /// <summary>
    /// Nested expression node in the abstract syntax tree (eg. 5*(10+12))
    /// </summary>
    public class NestedExpressionNode : AstNode
    {
    }


    /// <summary>
    /// Wraps a single node together with a display format string.
    /// </summary>
    public class CustomFormatNode : AstNode
    {
        public string CustomFormat { get; set; }

        public CustomFormatNode(AstNode node, string format)
        {
            AddChild(node);
            CustomFormat = format;
        }
    }
    /// <summary>
    /// Column variable node in the abstract syntax tree (e.g. {#0})
    /// </summary>
    public class ColumnVariableNode : AstNode
    {
        public ColumnVariableNode(string op, string text)
        {
            Op = op;
            ColumnName = text;
            // Strips the two leading and one trailing characters. For example, "{#12}" gives "12",
            // which parses to 12. Text shorter than 3 characters, or with a non-numeric middle,
            // throws.
            ColumnIndex = int.Parse(ColumnName.Substring(2, ColumnName.Length - 3), Culture.NumberFormat);
        }

        /// <summary>
        /// Gets the target column index as integer.
        /// eg. {#12} => 12
        /// </summary>
        public int ColumnIndex { get; private set; }

        /// <summary>
        /// Gets the column operator
        /// </summary>
        public string Op { get; set; }

        /// <summary>
        /// Gets the target column name.
        /// eg. "{#13}"
        /// </summary>
        public string ColumnName { get; set; }
    }

    /// <summary>
    /// Column Value node in the abstract syntax tree (e.g. [#0])
    /// </summary>
    public class ColumnValueNode : AstNode
    {
        public ColumnValueNode(string text)
        {
            ColumnName = text;
            // Same slicing as ColumnVariableNode. For example, "[#7]" gives 7.
            ColumnIndex = int.Parse(ColumnName.Substring(2, ColumnName.Length - 3), Culture.NumberFormat);
        }

        /// <summary>
        /// Gets the target column index as integer.
        /// eg. [#12] => 12
        /// </summary>
        public int ColumnIndex { get; private set; }

        /// <summary>
        /// Gets the target column name.
        /// eg. "[#13]"
        /// </summary>
        public string ColumnName { get; set; }
    }

    /// <summary>
    /// Format expression node in the abstract syntax tree (eg. fmt"123,456.789"(column1))
    /// </summary>
    public class FormatExpressionNode : AstNode
    {
        public FormatExpressionNode(string format, IEnumerable<AstNode> parameters)
        {
            Format = format;
            foreach (var param in parameters)
            {
                AddChild(param);
            }
        }

        public string Format { get; set; }
    }

    /// <summary>
    /// Function call node in the abstract syntax tree (eg. sum(#0))
    /// </summary>
    public class FuncCallNode : AstNode
    {
       public string Name { get; set; }
    }

    /// <summary>
    /// Number node in the abstract syntax tree
    /// </summary>
    public class NumberNode : AstNode
    {
        /// <summary>
        /// Initializes a new instance of the Compiler.NumberNode class.
        /// </summary>
        /// <param name="text">String representation of a double-precision
        /// floating-point number</param>
        public NumberNode(string text)
        {
            // Checks for "." because number parsing uses the invariant culture, so a comma is not
            // a decimal separator here.
            HasDecimal = text.IndexOf('.') >= 0; //<-- Invariant Culture
            Value = double.Parse(text, Culture.NumberFormat);
        }

        public bool HasDecimal { get; set; }

        public double Value { get; set; }

        public override string ToString()
        {
            return Value.ToString(Culture);
        }
    }

    /// <summary>
    /// Unary node in the abstract syntax tree (eg. ~A for Bitwise-Not operation)
    /// </summary>
    public class UnaryNode : AstNode
    {
        public string Operator { get; set; }

        /// <summary>
        /// Initializes a new instance of the Compiler.UnaryNode class.
        /// </summary>
        /// <param name="node">AST node</param>
        /// <param name="operation">String representation of the unary operation
        ///  (eg. "~" for BITW_NOT operation)</param>
        public UnaryNode(AstNode node, string operation)
        {
            AddChild(node);
            Operator = operation;
        }

        /// <summary>
        /// Initializes a new instance of the Compiler.UnaryNode class.
        /// </summary>
        public UnaryNode()
        {
        }

        /// <summary>
        /// Converts the unary operation into 
        /// a string representation consisting of it's operator
        /// and its first child node
        /// </summary>
        /// <returns>
        /// A string that represents the node and its child
        /// </returns>
        public override string ToString()
        {
            // Assumes at least one child. A node from the parameterless constructor throws here
            // until one is added.
            return string.Format("({0} {1})", Operator, Children[0]);
        }
    }

    /// <summary>
    /// String literal node in the abstract syntax tree 
    /// </summary>
    public class StringNode : AstNode
    {
        /// <summary>
        /// Initializes a new instance of the Compiler.StringNode class.
        /// </summary>
        /// <param name="value">String value</param>
        public StringNode(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        /// <summary>
        /// Converts the string literal into 
        /// a string in the format (String value)
        /// </summary>
        /// <returns>
        /// A string that represents the string literal node
        /// </returns>
        public override string ToString()
        {
            return string.Format("(String {0})", Value);
        }
        
    }

    /// <summary>
    /// Boolean node in the abstract syntax tree
    /// </summary>
    public class BoolNode : AstNode
    {
        /// <summary>
        /// Initializes a new instance of the Compiler.BoolNode class.
        /// </summary>
        /// <param name="value">String representation of a boolean ("true" or "false")</param>
        public BoolNode(string value)
        {
            // Convert.ToBoolean accepts only "true" or "false" in any case, with surrounding
            // whitespace. Anything else throws FormatException.
            Value = Convert.ToBoolean(value);
        }


        public bool Value { get; set; }

        /// <summary>
        /// Converts the boolean into 
        /// a string of the format "(Bool True)"
        /// </summary>
        /// <returns>
        /// A string that represents the boolean
        /// </returns>
        public override string ToString()
        {
            return string.Format("(Bool {0})", Value);
        }
    }

    /// <summary>
    /// Stream range of a AST node.
    /// Contains the start and end locations
    /// </summary>
    public class Range
    {
        /// <summary>
        /// Initalizes a new istance of the Compiler.Range class.
        /// </summary>
        /// <param name="start">Start position</param>
        /// <param name="end">End position</param>
        /// <param name="offset">Offset for multi-line documents</param>
        public Range(int start, int end, int offset)
        {
            Start = start;
            End = end;
            Offset = offset;
        }

        /// <summary>
        /// Gets or sets the start location (start index).
        /// </summary>
        public int Start { get; set; }

        /// <summary>
        /// Gets or sets the end location (end index).
        /// </summary>
        public int End { get; set; }

        public int StartWithOffset
        {
            get
            {
                return Start + Offset;
            }
        }

        public int EndWithOffset
        {
            get
            {
                return End + Offset;
            }
        }

        public int Offset { get; set; }

        public int Length
        {
            get
            {
                return (End - Start) + 1;
            }
        }

        /// <param name="ranges">Ranges to combine</param>
        public static Range Union(params Range[] ranges)
        {
            int min = ranges.Min(r => r.Start);
            int max = ranges.Max(r => r.End);
            return new Range(min, max, 0);
        }

        public Range ApplyOffset()
        {
            return new Range(StartWithOffset, EndWithOffset, 0);
        }

        /// <summary>
        /// Uses Start without the offset, so the text must be the same segment the range was
        /// measured in.
        /// </summary>
        public string GetText(string text)
        {
            return text.Substring(Start, Length);
        }
    }
}
