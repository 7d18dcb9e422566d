/*
 * Wraps each intercepted call with Serilog debug entries for its start and its result, and logs an
 * error message when the target throws.
 */
using Castle.DynamicProxy;
using Serilog;
using System;
using System.Linq;

namespace BribeRix.Services.Interceptors
{
    public class InvocationLogger : IInterceptor
    {
        public ILogger Logger { get; set; }

        public void Intercept(IInvocation invocation)
        {
            Logger.Debug(string.Format("Begin: calling method {0} on {1} with parameters {2}",
                invocation.Method.Name,
                invocation.InvocationTarget,
                string.Join(", ", invocation.Arguments.Select(a => (a ?? "").ToString()).ToArray())));

            try
            {
                invocation.Proceed();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Rethrows the exception unchanged, so the caller still sees it and no Done entry
                // is written.
                throw;
            }

            Logger.Debug(string.Format("Done: result was {0}.", invocation.ReturnValue));
        }
    }
}
