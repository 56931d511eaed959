/*
 * Adds a scalar SQLite function, fmt, that calls string.Format; for example, fmt('{0}-{1}', 'a',
 * 2) gives "a-2".
 */
using System.Data.SQLite;
using System.Linq;

namespace RalsaZo.Atlas.Common.Query
{
    [SQLiteFunction(Name = NAME, FuncType = FunctionType.Scalar)]
    public class SQLite_NetFormat : SQLiteFunction
    {
        public const string NAME = "fmt";

        public override object Invoke(object[] args)
        {
            return string.Format(args[0].ToString(), args.Skip(1).ToArray());
        }
    }
}
