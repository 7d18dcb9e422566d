/*
 * Reads and changes named application settings through repository commands, each built, executed
 * and then read through Result. Unlike the API key lookups, a failed execute throws a generic
 * Exception naming the setting instead of returning null.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command.AppSettings;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using System;

namespace BribeRix.Services
{
    /// <summary>
    /// Both interceptors apply when the class is registered with Autofac interception enabled.
    /// </summary>
    [Intercept(typeof(AppSettingCachingAdvice))]
    [Intercept(typeof(InvocationLogger))]
    public class AppSettingService : IAppSettingService
    {
        protected IRepository repository;

        public AppSettingService(IRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Only the model's Name and Value reach the command, and the returned setting comes from
        /// the command's Result rather than from the model.
        /// </summary>
        public AppSetting ChangeAppSetting(AppSetting model)
        {
            var change = new ChangeAppSetting(repository, model.Name,
                                               model.Value);


            if (!change.execute())
            {
                throw new Exception(String.Format("Tried changing {0} AppSetting, but it was unsuccessful", model.Name));
            }

            return change.Result();
        }

        public AppSetting FindAppSetting(string Name)
        {
            FindAppSetting find = new FindAppSetting(repository, Name);

            if (!find.execute())
            {
                throw new Exception(String.Format("Tried finding {0} AppSetting, but it was unsuccessful", Name));
            }

            return find.Result();
        }
    }
}
