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

        public void Dispose()
        {
            Container.Dispose();
            Database.Dispose();
        }
    }
}
