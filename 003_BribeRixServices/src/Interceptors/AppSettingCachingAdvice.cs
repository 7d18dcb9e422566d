/*
 * Caches FindAppSetting results by setting name, so a repeat call is answered from an in-memory
 * dictionary without running the target, while all other methods pass straight through.
 */
using Castle.DynamicProxy;
using BribeRix.Models;
using System.Collections.Generic;

namespace BribeRix.Services.Interceptors
{
    public class AppSettingCachingAdvice : IInterceptor
    {
        private Dictionary<string, AppSetting> AppSettingCache = new Dictionary<string, AppSetting>();

        public void Intercept(IInvocation invocation)
        {
            if (invocation.Method.Name == "FindAppSetting")
            {
                var settingName = (string)invocation.Arguments[0];

                if (AppSettingCache.ContainsKey(settingName))
                {
                    invocation.ReturnValue = AppSettingCache[settingName];
                    return;
                }

                invocation.Proceed();
                // Stores whatever came back, including null, so any later call with that name
                // returns it without proceeding.
                AppSettingCache[settingName] = (AppSetting)invocation.ReturnValue;
            }
            else
            {
                invocation.Proceed();
            }
        }
    }
}
