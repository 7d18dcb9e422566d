using Autofac;
using BribeRix.Services;
using System;
using Xunit;

// The services all talk to the one search cluster on localhost:9200, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BribeRix.Tests
{
    /// <summary>
    /// The back end as a caller builds it: the container made with ServicesModule on a test database.
    /// </summary>
    public class Backend : IDisposable
    {
        public TestDatabase Database { get; } = new TestDatabase();
        public IContainer Container { get; }

        public Backend()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ServicesModule(Database.ConnectionString));
            Container = builder.Build();
        }

        public T Get<T>() => Container.Resolve<T>();

        /// <summary>
        /// Fills the database with data/portal.sql: a site, a page and an application of every kind with one
        /// item each, the documents application 32 included.
        /// </summary>
        public Backend WithPortal()
        {
            Database.AddAppTables("AppbuilderData", 32);
            Database.AddAppTables("AppBuilderCategories", 32);
            Database.Run(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "data", "portal.sql")));
            Database.Run(@"INSERT INTO AppBuilderCategories32 (CategoryID, Category, ParentID) VALUES (1, 'Policies', 0);
                INSERT INTO AppbuilderData32 (ID, Title, OneLineDesc, CategoryID, UserID, DateEntered, Post) VALUES (1, 'Travel policy', 'How to book travel', 1, 1, '2020-01-01 09:00:00', 'yes')");
            return this;
        }

        public void Dispose()
        {
            Container.Dispose();
            Database.Dispose();
        }
    }
}
