/*
 * SQL Server stand-in, not the real server: no SQL Server can be had here, so the commands that the
 * sync library replacement would send over the provider's SqlConnection run on a SQLite file
 * (Mono.Data.Sqlite) named after the connection string's Initial Catalog, and a new database gets
 * the shipped schema NoteDB.sql. It rewrites only the T-SQL that those commands and the schema use.
 */
namespace Microsoft.Synchronization.Data.Server
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Mono.Data.Sqlite;

    internal static class SqlServerStandIn
    {
        static SqlServerStandIn()
        {
            SqliteFunction.RegisterFunction(typeof(GetUtcDate));
        }

        // Runs the command as SQL Server would: returns the rows it selects and fills its output
        // parameters, from "SET @p = @@rowcount" and "SELECT @p = expression".
        internal static DataTable Execute(IDbConnection connection, DbCommand command)
        {
            string rowCount = null, selected = null;
            string text = Regex.Replace(Rewrite(command.CommandText), @"SET (@\w+) = @@rowcount", m => { rowCount = m.Groups[1].Value; return ""; }, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"^\s*SELECT (@\w+) =", m => { selected = m.Groups[1].Value; return "SELECT"; }, RegexOptions.IgnoreCase);
            DataTable result = new DataTable();
            using (SqliteConnection database = Open(connection.ConnectionString))
            using (SqliteCommand sqlite = new SqliteCommand(text, database))
            {
                foreach (DbParameter parameter in command.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Input)
                    {
                        sqlite.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
                    }
                }
                if (rowCount != null)
                {
                    command.Parameters[rowCount].Value = sqlite.ExecuteNonQuery();
                    return result;
                }
                new SqliteDataAdapter(sqlite) { MissingSchemaAction = MissingSchemaAction.AddWithKey }.Fill(result);
            }
            if (selected != null)
            {
                DbParameter output = command.Parameters[selected];
                output.Value = output.DbType == DbType.DateTime ? Convert.ToDateTime(result.Rows[0][0], CultureInfo.InvariantCulture) : result.Rows[0][0];
            }
            return result;
        }

        private static SqliteConnection Open(string connectionString)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string file = Path.Combine(folder, new SqlConnectionStringBuilder(connectionString).InitialCatalog + ".sqlite");
            bool created = !File.Exists(file);
            SqliteConnection database = new SqliteConnection("Data Source=" + file);
            database.Open();
            if (created)
            {
                foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(folder, "NoteDB.sql")), @"^GO\s*$", RegexOptions.Multiline).Where(b => b.Trim() != ""))
                {
                    new SqliteCommand(Rewrite(batch), database).ExecuteNonQuery();
                }
            }
            return database;
        }

        private static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"dbo\.", "");
            sql = Regex.Replace(sql, @"SET IDENTITY_INSERT \w+ (ON|OFF)|IDENTITY\(\d+, ?\d+\)", "", RegexOptions.IgnoreCase);
            // SQLite has no deleted table: its trigger reads each removed row as old.
            return Regex.Replace(sql, @"CREATE TRIGGER (\w+) ON (\w+) FOR DELETE AS\s+INSERT INTO (.+?) SELECT (\w+), (.+?) FROM deleted", "CREATE TRIGGER $1 AFTER DELETE ON $2 BEGIN INSERT INTO $3 SELECT old.$4, $5; END", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        // GETUTCDATE() gives the UTC time in the text form that bound DateTime values take.
        [SqliteFunction(Name = "GETUTCDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class GetUtcDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DateTime.UtcNow;
            }
        }
    }
}
