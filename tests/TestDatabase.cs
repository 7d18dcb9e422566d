using BribeRix.Database;
using IXVONO.Hub.Core.Database.Command;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace BribeRix.Tests
{
    /// <summary>
    /// A SQLite database made from schema.sql in a folder of its own, and the Repository that runs on it.
    /// </summary>
    public class TestDatabase : IDisposable
    {
        public static readonly string Schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));

        public string Folder { get; } = Directory.CreateTempSubdirectory("briberix").FullName;
        public string ConnectionString => $"Data Source={Path.Combine(Folder, "test.db")}";
        public Repository Repository { get; }

        public TestDatabase()
        {
            Repository = new Repository(ConnectionString);
            Run(Schema);
        }

        /// <summary>
        /// Runs SQL through the repository, as the commands are run; gives the rows of the last result set.
        /// </summary>
        public Script Run(string sql, params SqlParameter[] parameters)
        {
            var script = new Script(sql, parameters);
            Repository.execute(script);
            return script;
        }

        /// <summary>
        /// Creates the tables of another application: the default one's tables from schema.sql, suffixed with the app id.
        /// </summary>
        public void AddAppTables(string table, int appId)
        {
            var create = Regex.Match(Schema, $@"CREATE TABLE {table} \([^;]*;").Value;
            Run(create.Replace($"CREATE TABLE {table} ", $"CREATE TABLE {table}{appId} "));
        }

        public void Dispose()
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }

        public class Script : BaseDataTableCommand
        {
            private readonly string sql;
            private readonly SqlParameter[] parameters;

            public Script(string sql, SqlParameter[] parameters)
            {
                this.sql = sql;
                this.parameters = parameters;
            }

            public override string getQuery() => sql;
            public override SqlParameter[] getParameters() => parameters;
            public System.Data.DataTable Rows => data;
        }
    }
}
