/*
 * Builds the back end's dependency graph from one connection string. The logger is a singleton
 * whose minimum level follows a LoggingLevelSwitch that is itself registered, so resolving that
 * switch and changing it changes logging for every service at run time.
 */
using Autofac;
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Interceptors;
using BribeRix.Services.Indexing;
using BribeRix.Services.Interceptors;
using Serilog;
using Serilog.Core;
using System.Configuration;
using System.IO;

namespace BribeRix.Services
{
    /// <summary>
    /// Registers the services with their repository, logger and interceptors, as a caller builds them: each
    /// service as its interface, intercepted as its [Intercept] attributes say. The log is written to the
    /// console and to backend.log in the configured logLocation.
    /// </summary>
    public class ServicesModule : Module
    {
        protected string ConnectionString;

        public ServicesModule(string connectionString)
        {
            ConnectionString = connectionString;
        }

        protected override void Load(ContainerBuilder builder)
        {
            var levelSwitch = new LoggingLevelSwitch();
            // Registering the same switch instance lets other code resolve it and raise or lower
            // the level the logger below obeys.
            builder.RegisterInstance(levelSwitch);
            builder.Register(c => new LoggerConfiguration()
                    .MinimumLevel.ControlledBy(levelSwitch)
                    .WriteTo.Console()
                    .WriteTo.File(Path.Combine(ConfigurationManager.AppSettings["logLocation"], "backend.log"))
                    .CreateLogger())
                .As<ILogger>().SingleInstance();

            // The interceptor types must be registered, because EnableInterfaceInterceptors
            // resolves each one named by an [Intercept] attribute from the container. Their
            // settable properties are injected after construction.
            builder.RegisterType<CommandExecutionLogger>().PropertiesAutowired();
            builder.RegisterType<InvocationLogger>().PropertiesAutowired();
            // A single AppSettingCachingAdvice instance is shared by every component that resolves
            // it.
            builder.RegisterType<AppSettingCachingAdvice>().SingleInstance();

            // Each resolution builds a new Repository on the module's connection string, wrapped
            // in a proxy of IRepository.
            builder.Register(c => new Repository(ConnectionString)).As<IRepository>().EnableInterfaceInterceptors();
            // AppSettingService is a singleton, so every consumer shares one instance and its
            // state. The other services get a new instance per resolution.
            builder.RegisterType<AppSettingService>().As<IAppSettingService>().SingleInstance().EnableInterfaceInterceptors();
            builder.RegisterType<APIKeyService>().As<IAPIKeyService>().EnableInterfaceInterceptors();
            builder.RegisterType<ConfigService>().As<IConfigService>().EnableInterfaceInterceptors();
            builder.RegisterType<SecurityService>().As<ISecurityService>().EnableInterfaceInterceptors();
            builder.RegisterType<SearchResultLinkService>().As<ISearchResultLinkService>().EnableInterfaceInterceptors();
            builder.RegisterType<SearchService>().As<ISearchService>().EnableInterfaceInterceptors();
            builder.RegisterType<SearchIndexingService>().As<ISearchIndexingService>().EnableInterfaceInterceptors();
            builder.RegisterType<SuggestService>().As<ISuggestService>().EnableInterfaceInterceptors();
        }
    }
}
