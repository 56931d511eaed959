// Stand-in for Perceiveit DynamicSQL (not served): SQL clauses rendered in the SQLite dialect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Perceiveit.Data.Query
{
    public enum Compare { Equals, GreaterThan, GreaterThanEqual, LessThan, LessThanEqual, Like, Is }
    public enum AggregateFunction { Sum, Max, Min, Avg, Count }
    public enum BinaryOp { Subtract }
    public enum Order { ASC, DESC }
    public enum Function { Unknown }
    [Flags] public enum DBColumnFlags { NotNull = 1 }

    public abstract class DBStatement
    {
        /// <summary>
        /// The db argument is ignored, so every statement comes out in this one bracket-quoted
        /// SQLite form, whereas the library builds the text with the statement builder of the
        /// database it is given.
        /// </summary>
        public string ToSQLString(DBDatabase db)
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb);

        internal static string Name(string name) => "[" + name + "]";
        internal static string Name(string owner, string name) => string.IsNullOrEmpty(owner) ? Name(name) : Name(owner) + "." + Name(name);

        internal static void WriteList<T>(StringBuilder sb, IEnumerable<T> items, Action<T> write)
        {
            var first = true;
            foreach (var item in items)
            {
                if (!first) sb.Append(", ");
                write(item);
                first = false;
            }
        }
    }

    public abstract class DBClause : DBStatement
    {
        public string Alias { get; set; }

        internal void WriteAliased(StringBuilder sb)
        {
            Write(sb);
            if (!string.IsNullOrEmpty(Alias)) sb.Append(" AS ").Append(Name(Alias));
        }
    }

    public class DBField : DBClause
    {
        private string _table, _name;
        public static DBField Field(string name) => new DBField { _name = name };
        public static DBField Field(string table, string name) => new DBField { _table = table, _name = name };
        internal override void Write(StringBuilder sb) => sb.Append(Name(_table, _name));
    }

    public class DBTable : DBClause
    {
        private string _owner, _name;
        public static DBTable Table(string owner, string name) => new DBTable { _owner = owner, _name = name };
        public DBTable As(string alias) { Alias = alias; return this; }
        internal override void Write(StringBuilder sb) => sb.Append(Name(_owner, _name));
    }

    public class DBParam : DBClause
    {
        private string _name;
        public static DBParam Param(string name) => new DBParam { _name = name };
        internal override void Write(StringBuilder sb) => sb.Append('@').Append(_name);
    }

    public class DBConst : DBClause
    {
        private string _literal;
        public static DBConst String(string value) => new DBConst { _literal = "'" + value.Replace("'", "''") + "'" };
        public static DBConst Const(int value) => new DBConst { _literal = value.ToString(CultureInfo.InvariantCulture) };
        public static DBConst Null() => new DBConst { _literal = "NULL" };
        internal override void Write(StringBuilder sb) => sb.Append(_literal);
    }

    public class DBFunction : DBClause
    {
        public static DBFunction Function() => new DBFunction();
        public Function KnownFunction { get; set; }
        public string FunctionName { get; set; }
        public List<DBClause> Parameters { get; } = new List<DBClause>();

        internal override void Write(StringBuilder sb)
        {
            sb.Append(FunctionName).Append('(');
            WriteList(sb, Parameters, p => p.Write(sb));
            sb.Append(')');
        }
    }

    public class DBAggregate : DBFunction
    {
        public static DBAggregate Aggregate(AggregateFunction func, DBClause arg)
            => new DBAggregate { FunctionName = func.ToString().ToUpperInvariant(), Parameters = { arg } };
    }

    public class DBCalc : DBClause
    {
        private static readonly string[] Operators = { " - " };
        private DBClause _left, _right;
        private BinaryOp _op;
        public static DBCalc Calculate(DBClause left, BinaryOp op, DBClause right) => new DBCalc { _left = left, _op = op, _right = right };

        internal override void Write(StringBuilder sb)
        {
            sb.Append('(');
            _left.Write(sb);
            sb.Append(Operators[(int)_op]);
            _right.Write(sb);
            sb.Append(')');
        }
    }

    public class DBComparison : DBClause
    {
        private static readonly string[] Operators = { " = ", " > ", " >= ", " < ", " <= ", " LIKE ", " IS " };
        private Action<StringBuilder> _write;

        public static DBComparison Compare(DBClause left, Compare op, DBClause right)
            => new DBComparison { _write = sb => { left.Write(sb); sb.Append(Operators[(int)op]); right.Write(sb); } };

        public static DBComparison Equal(DBClause left, DBClause right) => Compare(left, Query.Compare.Equals, right);

        public static DBComparison Between(DBClause value, DBClause min, DBClause max)
            => new DBComparison { _write = sb => { value.Write(sb); sb.Append(" BETWEEN "); min.Write(sb); sb.Append(" AND "); max.Write(sb); } };

        public static DBComparison Not(DBComparison inner)
            => new DBComparison { _write = sb => { sb.Append("NOT ("); inner.Write(sb); sb.Append(')'); } };

        public static DBComparison All(params DBComparison[] items) => Join(" AND ", items);
        public static DBComparison Any(params DBComparison[] items) => Join(" OR ", items);

        private static DBComparison Join(string op, DBComparison[] items)
            => new DBComparison
            {
                _write = sb =>
                {
                    sb.Append('(');
                    for (var i = 0; i < items.Length; i++)
                    {
                        if (i > 0) sb.Append(op);
                        items[i].Write(sb);
                    }
                    sb.Append(')');
                }
            };

        internal override void Write(StringBuilder sb) => _write(sb);
    }
}
