/*
 * Static SQLite helpers for ADO.NET connections. They map between type names and DbType, turn cell
 * values into the text or DateTime form stored in a column, build positional ATTACH and DETACH
 * commands, create and re-key password-protected files, and read or change page size.
 * TestConnection checks a file and password by attaching the file to a throwaway in-memory
 * connection, and ChangeFileDatabasePassword relies on that check before re-keying. Statements
 * from the Perceiveit query builder become SQL through a shared in-memory database created on
 * first use.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.AtlasType;
using Perceiveit.Data;
using Perceiveit.Data.Query;
using Perceiveit.Data.SqLite;

namespace RalsaZo.Atlas.Common.SQLite
{
    public static class SQLiteUtility
    {
        /// <summary>
        /// Both maps are built on the first lookup and reused afterwards; the name-to-type map
        /// ignores case.
        /// </summary>
        private static Dictionary<string, DbType> _axTypeToDbType;
        private static Dictionary<DbType, string> _dbTypeToAxType;
        /// <summary>
        /// Cached default page size; it stays null until GetDefaultPageSize has read it once.
        /// </summary>
        private static int? DEFAULT_PAGE_SIZE = null;
        private static DBDatabase _db;
        public static DBDatabase DB
        {
            get
            {
                // Created on first access as an in-memory SQLite database and then kept in the
                // static field; ToSQL uses it to render statements in the SQLite dialect.
                if (_db == null)
                {
                    var imp = DBSqLiteImplementaion.Create();
                    _db = imp.CreateDatabase("Data Source=:memory:", imp.ProviderName, new SQLiteFactory());
                }

                return _db;
            }
        }

        public static SQLiteConnection CreateConnection(string connectionString)
        {
            return new SQLiteConnection(connectionString, true);
        }

        public static DbType GetDbType(string type)
        {
            if (_axTypeToDbType == null)
            {
                // "Enum", "String" and "VarString" all map to DbType.String, so this map is not
                // one-to-one with GetAxType, where String always maps back to "String".
                _axTypeToDbType = new Dictionary<string, DbType>(StringComparer.InvariantCultureIgnoreCase);
                _axTypeToDbType.Add("Date", DbType.Date);
                _axTypeToDbType.Add("DateTime", DbType.DateTime);
                _axTypeToDbType.Add("Enum", DbType.String);
                _axTypeToDbType.Add("Int64", DbType.Int64);
                _axTypeToDbType.Add("Int16", DbType.Int16);
                _axTypeToDbType.Add("Integer", DbType.Int32);
                _axTypeToDbType.Add("Real", DbType.Double);
                _axTypeToDbType.Add("String", DbType.String);
                _axTypeToDbType.Add("Time", DbType.Time);
                _axTypeToDbType.Add("VarString", DbType.String);
            }

            DbType dbType;
            // An unknown name leaves dbType at default(DbType), the enum's zero value, which is
            // returned without an error.
            _axTypeToDbType.TryGetValue(type, out dbType);
            return dbType;
           
        }

        public static string GetAxType(DbType type)
        {
            if (_dbTypeToAxType == null)
            {
                _dbTypeToAxType = new Dictionary<DbType, string>();
                _dbTypeToAxType.Add(DbType.Date, "Date");
                _dbTypeToAxType.Add(DbType.DateTime, "DateTime");
                _dbTypeToAxType.Add(DbType.Int64, "Int64");
                _dbTypeToAxType.Add(DbType.Int32, "Integer");
                _dbTypeToAxType.Add(DbType.Int16, "Int16");
                _dbTypeToAxType.Add(DbType.Double, "Real");
                _dbTypeToAxType.Add(DbType.String, "String");
                _dbTypeToAxType.Add(DbType.Time, "Time");
            }

            string axType;
            // A DbType with no entry, such as Boolean, returns null.
            _dbTypeToAxType.TryGetValue(type, out axType);
            return axType;
        }

        public static object FormatCellValueBeforeInsert(
            string columnDbType, object cellValue, bool isUtcDateTime, bool isReturnUtc)
        {
            // Only the type names "Time", "Date" and "DateTime" can change the value; any other
            // type name, or a value of another CLR type, is returned unchanged.
            switch (columnDbType)
            {
                case "Time":
                    // DateTime and Time values both become "HH:mm:ss" text, which keeps only the
                    // time of day.
                    if (cellValue is DateTime)
                        cellValue = FormatTime((DateTime) cellValue);
                    else if (cellValue is Time)
                        cellValue = FormatTime((Time) cellValue);
                    break;
                case "Date":
                    if (cellValue is DateTime)
                        cellValue = FormatDate((DateTime) cellValue);
                    break;

                case "DateTime":
                    // This case returns a DateTime rather than text; the two flags decide its Kind
                    // and whether its clock value shifts.
                    if (!(cellValue is DateTime)) break;
                    // When the flags agree (UTC stored and UTC wanted, or neither), only the Kind
                    // is set to Unspecified; the two mixed cases shift the clock.
                    if (isUtcDateTime)
                    {
                        // We need local datetime when pulling from database
                        if(isReturnUtc)
                        {
                            cellValue =
                                DateTime.SpecifyKind((DateTime) cellValue, DateTimeKind.Unspecified);
                        }
                        else
                        {
                            cellValue =
                                DateTime.SpecifyKind((DateTime) cellValue, DateTimeKind.Utc);
                            // The value is taken as UTC and shifted to the machine's zone, so at
                            // UTC+2, 10:00 becomes 12:00 local.
                            cellValue = ((DateTime) cellValue).ToLocalTime();
                        }
                    }
                    else
                    {
                        // We need UTC datetime when pulling from database
                        if (isReturnUtc)
                        {
                            cellValue =
                                DateTime.SpecifyKind((DateTime) cellValue, DateTimeKind.Local);
                            // The reverse shift: the value is taken as local, so at UTC+2, 12:00
                            // becomes 10:00 UTC.
                            cellValue = ((DateTime)cellValue).ToUniversalTime();
                        }
                        else
                        {
                            cellValue =
                                DateTime.SpecifyKind((DateTime) cellValue, DateTimeKind.Unspecified);

                        }
                    }

                    break;
            }

            return cellValue;
        }

        public static string FormatTime(DateTime cellValue)
        {
            return cellValue.ToString("HH:mm:ss");
        }

        public static string FormatTime(Time cellValue)
        {
            // The Time is cast to whole seconds and placed on day one of year one, so 3725 formats
            // as "01:02:05". A day or more wraps around, so 90000 gives "01:00:00".
            return FormatTime(new DateTime(TimeSpan.FromSeconds((int)cellValue).Ticks));
        }

        public static string FormatDate(DateTime cellValue)
        {
            return cellValue.ToString("yyyy-MM-dd");
        }

        public static string FormatDateTime(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string ToSQL(this DBStatement db)
        {
            // Uses the shared DB for the SQL dialect, so the first call creates it.
            return db.ToSQLString(DB);
        }

        public static IDbCommand CreateCommand(this IDbConnection connection, string sql, params object[] args)
        {
            var cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            // Parameters are unnamed and added in args order, so they bind to positional "?"
            // placeholders from left to right.
            foreach (var value in args)
            {
                var param = cmd.CreateParameter();
                param.Value = value;
                cmd.Parameters.Add(param);
            }
            return cmd;
        }

        public static void CreateNewFileCacheDatabase(FileInfo databaseFile, string password)
        {
            // An existing file is refused; the file itself is created when the connection opens.
            if (File.Exists(databaseFile.FullName))
                throw new Exception("Database file already exists.\n" + databaseFile.FullName);

            var csb = new SQLiteConnectionStringBuilder();
            csb.DataSource = databaseFile.FullName;

            using (var con = CreateConnection(csb.ToString()))
            {
                con.Open();
                // A null or empty password leaves the new file without a key; otherwise the fresh
                // database is keyed at once.
                if (!String.IsNullOrEmpty(password))
                    con.ChangePassword(password);
            }
        }

        public static void ChangeFileDatabasePassword(string fileName, string oldPassword, string newPassword)
        {
            using (var memoryCon = CreateConnection("Data Source=:memory:"))
            {
                memoryCon.Open();

                Exception ex;
                // The old password is checked by attaching the file in TestConnection, and the
                // exception it captured is thrown when there is one.
                if (!TestConnection(fileName, oldPassword, out ex))
                {
                    if (ex != null)
                        throw ex;
                    throw new Exception("Cannot verify old password.");
                }
            }

            var csb = new SQLiteConnectionStringBuilder();
            csb.DataSource = fileName;

            using (var con = new SQLiteConnection(csb.ToString()))
            {
                // The old key must be set before Open so the existing file can be read;
                // ChangePassword then re-keys it.
                con.SetPassword(oldPassword);
                con.Open();
                con.ChangePassword(newPassword);
            }
        }

        public static Action<IDbCommand> BuildAttachCommandFactory(string databaseName, string dataSource, string password)
        {
            // The returned action fills in any command passed to it, so it can be applied to
            // commands created later; CreateAttachCommand applies it at once.
            return (command) =>
            {
                command.CommandText = "ATTACH ? AS ?;";

                // The path must be added before the alias because the parameters bind to the "?"
                // placeholders by position.
                var p1 = command.CreateParameter();
                p1.Value = dataSource;
                command.Parameters.Add(p1);

                var p2 = command.CreateParameter();
                p2.Value = databaseName;
                command.Parameters.Add(p2);


                // With a password, a third parameter is added and the text gains a KEY clause, so
                // the attached file is opened with that key.
                if (!String.IsNullOrEmpty(password))
                {
                    var p3 = command.CreateParameter();
                    p3.Value = password;
                    command.Parameters.Add(p3);
                    command.CommandText = "ATTACH ? AS ? KEY ?;";
                }
            };
        }

        public static IDbCommand CreateAttachCommand(this IDbConnection connection, string databaseName, string dataSource, string password)
        {
            var command = connection.CreateCommand();
            BuildAttachCommandFactory(databaseName, dataSource, password)(command);
            return command;
        }

        public static bool TestConnection(string databaseFile, string password, out Exception attachException)
        {
            using (var ms = CreateConnection("Data Source=:memory:"))
            {
                var success = false;
                var dbName = "testcon_db";
                attachException = null;
                try
                {
                    // A missing file is reported through attachException before anything is
                    // opened; in SQLite, ATTACH on a missing path creates a new empty file.
                    if (!File.Exists(databaseFile))
                    {
                        attachException = new Exception("Database file does not exist.");
                        return false;
                    }

                    // The attach runs on this throwaway in-memory connection, which is opened only
                    // after the command is built.
                    using (var attach = CreateAttachCommand(ms, dbName, databaseFile, password))
                    {
                        ms.Open();
                        try
                        {
                            attach.ExecuteNonQuery();
                            success = true;
                            return true;
                        }
                        catch (SQLiteException sqle)
                        {
                            // Only SQLiteException is caught and wrapped; any other exception
                            // propagates out of the method.
                            attachException =
                                new Exception("Wrong password or corrupted/not a SQLite database file.", sqle);
                        }

                        
                    }
                }
                finally
                {
                    // Detach runs only after a successful attach, and the finally block runs on
                    // the early return true as well.
                    if (success)
                    {
                        using (var detach = CreateDetachCommand(ms, dbName))
                        {
                            detach.ExecuteNonQuery();
                        }
                    }
                }

                return false;
            }
        }

        public static void BuildDetachCommand(IDbCommand command, string databaseName)
        {
            // The alias is bound as a parameter and must match the name given to ATTACH.
            command.CommandText = "DETACH ?;";

            var p1 = command.CreateParameter();
            p1.Value = databaseName;
            command.Parameters.Add(p1);
        }

        public static IDbCommand CreateDetachCommand(this IDbConnection connection, string databaseName)
        {
            var command = connection.CreateCommand();
            BuildDetachCommand(command, databaseName);
            return command;
        }

        public static void ChangePageSize(string fileName, int pageSize)
        {
            var csb = new SQLiteConnectionStringBuilder();
            csb.DataSource = fileName;

            using (var cn = CreateConnection(csb.ToString()))
            {
                cn.Open();

                using (var cmd = cn.CreateCommand())
                {
                    try
                    {
                        // A new page_size reaches an existing database only when VACUUM rebuilds
                        // it, so these two statements must run in this order.
                        cmd.CommandText = String.Format("PRAGMA page_size={0};", pageSize);
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Unexpected error while changing page size.\n" + cmd.CommandText, ex);
                    }

                    try
                    {
                        cmd.CommandText = "vacuum;";
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Unexpected error while vacuuming database.\n" + cmd.CommandText, ex);
                    }

                    // The size is read back from "main". If SQLite ignored the requested value,
                    // the sizes differ and the exception reports both.
                    int cacheEidPageSize = GetPageSize(cn, "main");
                    if (cacheEidPageSize != pageSize)
                        throw new Exception(
                            String.Format("Cannot import database of different page_size: (source: {0}, target:{1})", cacheEidPageSize, pageSize));
                }
            }
        }

        public static int GetPageSize(IDbConnection connection, string schemaName)
        {
            // A null or blank schema falls back to "main".
            if (String.IsNullOrWhiteSpace(schemaName))
                schemaName = "main";

            int pageSize;
            using (var cmd = connection.CreateCommand())
            {
                // The schema name is wrapped in double quotes, with embedded quotes doubled, so
                // a"b becomes "a""b".
                cmd.CommandText = "PRAGMA \"" + schemaName.Replace("\"", "\"\"") + "\".page_size;";
                pageSize = Convert.ToInt32(cmd.ExecuteScalar());
            }
            return pageSize;
        }

        public static int GetDefaultPageSize()
        {
            // The first call opens an in-memory database to read SQLite's default page size; later
            // calls return the cached value.
            if (DEFAULT_PAGE_SIZE == null)
            {
                try
                {
                    using (var cn = CreateConnection("Data Source=:memory:"))
                    {
                        cn.Open();
                        DEFAULT_PAGE_SIZE = GetPageSize(cn, "main");
                    }
                }
                catch (Exception exe)
                {
                    throw new Exception("Unexpected error when getting the default page size for SQLite.", exe);
                }
            }

            return DEFAULT_PAGE_SIZE.Value;
        }

        public static int GetPageSize(string fileName)
        {
            // A missing file throws before any connection opens, since opening one would create an
            // empty file.
            if (!File.Exists(fileName))
                throw new Exception("File does not exist.\n" + fileName);

            var csb = new SQLiteConnectionStringBuilder();
            csb.DataSource = fileName;

            using (var cn = CreateConnection(csb.ToString()))
            {
                cn.Open();

                using (var cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA page_size;";
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }
    }
}
