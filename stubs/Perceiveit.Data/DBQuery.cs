// Stand-in for Perceiveit DynamicSQL (not served): SELECT/INSERT/DELETE and DDL statements in the SQLite dialect.
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Perceiveit.Data.Query
{
    public abstract class DBQuery : DBStatement
    {
        public static DBSelectQuery Select(params DBClause[] fields)
        {
            var q = new DBSelectQuery();
            foreach (var f in fields) q.Field(f);
            return q;
        }

        public static DBSelectQuery SelectAll() => new DBSelectQuery();
        public static DBDeleteQuery DeleteFrom(DBTable table) => new DBDeleteQuery(table);
        public static DBInsertQuery InsertInto(string owner, string table) => new DBInsertQuery(DBTable.Table(owner, table));
        public static DBInsertQuery InsertInto(string table) => new DBInsertQuery(DBTable.Table(null, table));
        public static DBInsertQuery InsertInto(DBTable table) => new DBInsertQuery(table);
        public static DBCreateFactory Create { get; } = new DBCreateFactory();
        public static DBDropFactory Drop { get; } = new DBDropFactory();
    }

    public abstract class DBFilteredQuery : DBQuery
    {
        private DBComparison _where;

        public DBFilteredQuery Where(DBComparison comparison) { _where = comparison; return this; }

        public DBFilteredQuery AndWhere(DBComparison comparison)
        {
            _where = _where == null ? comparison : DBComparison.All(_where, comparison);
            return this;
        }

        internal void WriteWhere(StringBuilder sb)
        {
            if (_where == null) return;
            sb.Append(" WHERE ");
            _where.Write(sb);
        }
    }

    public class DBSelectQuery : DBFilteredQuery
    {
        private class Join { public string Kind; public DBTable Table; public DBComparison On; }

        private readonly List<DBClause> _fields = new List<DBClause>();
        private readonly List<Join> _joins = new List<Join>();
        private readonly List<DBClause> _groupBy = new List<DBClause>();
        private readonly List<KeyValuePair<DBClause, Order>> _orderBy = new List<KeyValuePair<DBClause, Order>>();
        private DBTable _from;
        private DBClause _last;
        private int? _offset, _count;

        public DBSelectQuery Field(DBClause field) { _fields.Add(field); _last = field; return this; }

        /// <summary>Names the field or table added last.</summary>
        public DBSelectQuery As(string alias) { _last.Alias = alias; return this; }

        public DBSelectQuery From(DBTable table) { _from = table; _last = table; return this; }
        public DBSelectQuery InnerJoin(DBTable table) => AddJoin("INNER JOIN", table);
        public DBSelectQuery LeftJoin(DBTable table) => AddJoin("LEFT OUTER JOIN", table);

        private DBSelectQuery AddJoin(string kind, DBTable table)
        {
            _joins.Add(new Join { Kind = kind, Table = table });
            _last = table;
            return this;
        }

        public DBSelectQuery On(string table1, string field1, Compare op, string table2, string field2)
        {
            _joins[_joins.Count - 1].On = DBComparison.Compare(DBField.Field(table1, field1), op, DBField.Field(table2, field2));
            return this;
        }

        public DBSelectQuery And(string table1, string field1, Compare op, string table2, string field2)
        {
            var join = _joins[_joins.Count - 1];
            join.On = DBComparison.All(join.On, DBComparison.Compare(DBField.Field(table1, field1), op, DBField.Field(table2, field2)));
            return this;
        }

        public DBSelectQuery GroupBy(DBClause clause) { _groupBy.Add(clause); return this; }
        public DBSelectQuery OrderBy(DBClause clause, Order order) { _orderBy.Add(new KeyValuePair<DBClause, Order>(clause, order)); return this; }
        public DBSelectQuery TopRange(int offset, int count) { _offset = offset; _count = count; return this; }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("SELECT ");
            if (_fields.Count == 0) sb.Append('*');
            WriteList(sb, _fields, f => f.WriteAliased(sb));
            if (_from != null)
            {
                sb.Append(" FROM ");
                _from.WriteAliased(sb);
            }
            foreach (var join in _joins)
            {
                sb.Append(' ').Append(join.Kind).Append(' ');
                join.Table.WriteAliased(sb);
                sb.Append(" ON ");
                join.On.Write(sb);
            }
            WriteWhere(sb);
            if (_groupBy.Count > 0)
            {
                sb.Append(" GROUP BY ");
                WriteList(sb, _groupBy, g => g.Write(sb));
            }
            if (_orderBy.Count > 0)
            {
                sb.Append(" ORDER BY ");
                WriteList(sb, _orderBy, o => { o.Key.Write(sb); sb.Append(o.Value == Order.DESC ? " DESC" : " ASC"); });
            }
            if (_count.HasValue) sb.Append(" LIMIT ").Append(_count.Value).Append(" OFFSET ").Append(_offset.Value);
        }
    }

    public class DBDeleteQuery : DBFilteredQuery
    {
        private readonly DBTable _table;
        internal DBDeleteQuery(DBTable table) { _table = table; }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("DELETE FROM ");
            _table.Write(sb);
            WriteWhere(sb);
        }
    }

    public class DBInsertQuery : DBQuery
    {
        private readonly DBTable _table;
        private readonly List<string> _fields = new List<string>();
        private readonly List<DBClause> _values = new List<DBClause>();
        private DBSelectQuery _select;
        internal DBInsertQuery(DBTable table) { _table = table; }

        public DBInsertQuery Field(string name) { _fields.Add(name); return this; }
        public DBInsertQuery Value(DBClause value) { _values.Add(value); return this; }
        public DBInsertQuery Select(DBSelectQuery select) { _select = select; return this; }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("INSERT INTO ");
            _table.Write(sb);
            if (_fields.Count > 0)
            {
                sb.Append(" (");
                WriteList(sb, _fields, f => sb.Append(Name(f)));
                sb.Append(')');
            }
            if (_select != null)
            {
                sb.Append(' ');
                _select.Write(sb);
                return;
            }
            sb.Append(" VALUES (");
            WriteList(sb, _values, v => v.Write(sb));
            sb.Append(')');
        }
    }

    public class DBCreateFactory
    {
        public DBCreateTableQuery Table(string owner, string name) => new DBCreateTableQuery(DBTable.Table(owner, name));
        public DBCreateTableQuery Table(string name) => new DBCreateTableQuery(DBTable.Table(null, name));
        public DBCreateIndexQuery Index(string owner, string name) => new DBCreateIndexQuery(owner, name);
    }

    public class DBCreateTableQuery : DBQuery
    {
        private readonly DBTable _table;
        private readonly List<string> _columns = new List<string>();
        internal DBCreateTableQuery(DBTable table) { _table = table; }

        public DBCreateTableQuery Add(string name, DbType type, int length, DBColumnFlags flags, string extra = "")
        {
            var column = Name(name) + " " + TypeName(type) + (length > 0 ? "(" + length + ")" : "");
            if ((flags & DBColumnFlags.NotNull) != 0) column += " NOT NULL";
            if (!string.IsNullOrEmpty(extra)) column += " " + extra;
            _columns.Add(column);
            return this;
        }

        // Declared types that System.Data.SQLite maps back to the same DbType when reading.
        private static string TypeName(DbType type)
        {
            switch (type)
            {
                case DbType.Int16: return "SMALLINT";
                case DbType.Int32: return "INT";
                case DbType.Int64: return "BIGINT";
                case DbType.Double: return "REAL";
                case DbType.Date: return "DATE";
                case DbType.DateTime: return "DATETIME";
                case DbType.Time: return "TIME";
                default: return "TEXT";
            }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("CREATE TABLE ");
            _table.Write(sb);
            sb.Append(" (").Append(string.Join(", ", _columns)).Append(')');
        }
    }

    public class DBCreateIndexQuery : DBQuery
    {
        private readonly string _owner, _name;
        private string _table;
        private string[] _columns;
        internal DBCreateIndexQuery(string owner, string name) { _owner = owner; _name = name; }

        public DBCreateIndexQuery On(string table) { _table = table; return this; }
        public DBCreateIndexQuery Columns(string[] columns) { _columns = columns; return this; }

        // SQLite takes the schema on the index name; the table is named bare.
        internal override void Write(StringBuilder sb)
        {
            sb.Append("CREATE INDEX ").Append(Name(_owner, _name)).Append(" ON ").Append(Name(_table)).Append(" (");
            WriteList(sb, _columns, c => sb.Append(Name(c)));
            sb.Append(')');
        }
    }

    public class DBDropFactory
    {
        public DBDropQuery Table(string owner, string name) => new DBDropQuery("TABLE", owner, name);
        public DBDropQuery Index(string owner, string name) => new DBDropQuery("INDEX", owner, name);
    }

    public class DBDropQuery : DBQuery
    {
        private readonly string _kind, _owner, _name;
        private bool _ifExists;
        internal DBDropQuery(string kind, string owner, string name) { _kind = kind; _owner = owner; _name = name; }

        public DBDropQuery IfExists() { _ifExists = true; return this; }

        internal override void Write(StringBuilder sb)
            => sb.Append("DROP ").Append(_kind).Append(_ifExists ? " IF EXISTS " : " ").Append(Name(_owner, _name));
    }
}
