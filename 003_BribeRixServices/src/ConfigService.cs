/*
 * Saves a requested log level through the app-setting service and applies it right away to the
 * shared Serilog LoggingLevelSwitch. It also reports the configured log directory. The Intercept
 * attribute routes calls through InvocationLogger when the class is resolved through Autofac with
 * interception enabled.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command.Applications;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using Serilog.Core;
using System.Configuration;

namespace BribeRix.Services
{
    [Intercept(typeof(InvocationLogger))]
    public class ConfigService : IConfigService
    {
        protected IAppSettingService AppSettingService;
        protected LoggingLevelSwitch LogLevelSwitch;

        public ConfigService(IAppSettingService AppSettingService, LoggingLevelSwitch LogLevelSwitch)
        {
            this.AppSettingService = AppSettingService;
            this.LogLevelSwitch = LogLevelSwitch;
        }

        /// <summary>
        /// The setting is stored first and the switch is set afterwards, whatever the store
        /// returned. "0" to "5" map from Fatal up to Verbose. Any other string, such as "7" or "",
        /// falls to Warning, but that raw value is still what gets stored. The method returns
        /// whether the stored value equals the requested one, so "3" stored as "3" gives true and
        /// Information.
        /// </summary>
        public bool ChangeLogLevel(AppSetting logLevel)
        {
            var storedSetting = AppSettingService.ChangeAppSetting(logLevel);
            switch (logLevel.Value)
            {
                case "5":
                    LogLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Verbose;
                    break;
                case "4":
                    LogLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Debug;
                    break;
                case "3":
                    LogLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Information;
                    break;
                case "2":
                    LogLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Warning;
                    break;
                case "1":
                    LogLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Error;
                    break;
                case "0":
                    LogLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Fatal;
                    break;
                default:
                    LogLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Warning;
                    break;
            }

            return logLevel.Value == storedSetting.Value;
        }

        /// <summary>
        /// A missing "logLocation" key gives a null directory, which is still wrapped in an
        /// OkResult.
        /// </summary>
        public object FindLogLocation()
        {
            string logDirectory = ConfigurationManager.AppSettings["logLocation"];
            return new OkResult<string>(logDirectory);
        }
    }
}
