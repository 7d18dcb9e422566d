// The short example of the back end: what a caller does to build it, fill the search cluster and search it.
// The search cluster stand-in must be running first: dotnet run --project stubs/ElasticStandIn
using Autofac;
using BribeRix.Database;
using BribeRix.Models;
using BribeRix.Services;
using BribeRix.Services.Indexing;
using IXVONO.Hub.Core.Database.Command;
using Microsoft.Data.Sqlite;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;

namespace BribeRix.Example
{
    /// <summary>
    /// Fills the database on first run, indexes it, searches the words given on the command line
    /// and prints results and suggestions.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["BackEnd"].ConnectionString;
            // Only when the SQLite file is missing are schema.sql and then sample.sql run, in that
            // order, so the tables exist before the sample rows go in.
            if (!File.Exists(new SqliteConnectionStringBuilder(connectionString).DataSource))
            {
                // This repository is built directly, outside the container, so its commands pass
                // through no interceptors.
                var repository = new Repository(connectionString);
                foreach (var script in new[] { "schema.sql", "sample.sql" })
                    repository.execute(new Script(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, script))));
            }

            var builder = new ContainerBuilder();
            builder.RegisterModule(new ServicesModule(connectionString));
            using (var container = builder.Build())
            {
                // Wait() blocks until the whole bulk indexing pass has finished, so the search
                // below sees the indexed data.
                container.Resolve<ISearchIndexingService>().BulkIndexAll().Wait();

                // With no arguments the query is the empty string.
                var words = string.Join(" ", args);
                // The search asks for page 1 with 10 results per page and an empty filter.
                var response = container.Resolve<ISearchService>().SearchAll(words, new SearchFilter(), 1, 10);
                Console.WriteLine($"{response.Total} found for \"{words}\"");
                foreach (var result in response.SearchResults)
                    Console.WriteLine($"{result.Category}: {result.Title} - {result.Link}");

                // Result blocks until the suggestions arrive.
                var suggestions = container.Resolve<ISuggestService>().SuggestAllAsync(words).Result;
                foreach (var suggestion in suggestions.Suggestions)
                    foreach (var option in suggestion.Options)
                        Console.WriteLine($"Suggested: {option.Text}");
            }
        }

        /// <summary>
        /// A SQL script run as a command.
        /// </summary>
        private class Script : BaseDataTableCommand
        {
            /// <summary>
            /// The script's full text runs as one query with no parameters.
            /// </summary>
            private readonly string sql;

            public Script(string sql)
            {
                this.sql = sql;
            }

            public override string getQuery() => sql;
            public override SqlParameter[] getParameters() => new SqlParameter[0];
        }
    }
}
