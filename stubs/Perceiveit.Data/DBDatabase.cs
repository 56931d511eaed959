// Stand-in for Perceiveit DynamicSQL (not served): the database a statement is rendered for (SQLite only).
using System.Data.Common;

namespace Perceiveit.Data
{
    public class DBDatabase
    {
    }
}

namespace Perceiveit.Data.SqLite
{
    public class DBSqLiteImplementaion
    {
        public string ProviderName => "System.Data.SQLite";

        public static DBSqLiteImplementaion Create() => new DBSqLiteImplementaion();

        public DBDatabase CreateDatabase(string connectionString, string providerName, DbProviderFactory factory) => new DBDatabase();
    }
}
