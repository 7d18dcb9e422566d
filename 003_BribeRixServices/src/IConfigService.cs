/*
 * Declares two configuration operations: finding the log location as an untyped Object, and
 * changing the log level from an AppSetting, returning a Boolean.
 */
using System;
using BribeRix.Database;
using BribeRix.Database.Command.AppSettings;
using AppConfigurationManager = System.Configuration.ConfigurationManager;
using BribeRix.Models;
using Newtonsoft.Json;
using Serilog;

namespace BribeRix.Services
{
    public interface IConfigService
    {
        Object FindLogLocation();
        Boolean ChangeLogLevel(AppSetting logLevel);
    }

}
