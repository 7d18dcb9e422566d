/*
 * A Castle DynamicProxy interceptor. For each intercepted execute call it writes a Debug log line
 * with readable SQL text, then lets the call proceed, and it logs the message of any exception
 * before rethrowing it. PrepareSQL turns line breaks and tabs into single spaces and inlines each
 * parameter value in quotes.
 */
using Castle.DynamicProxy;
using IXVONO.Hub.Core.Database.Command;
using Serilog;
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace BribeRix.Database.Interceptors
{
    public class CommandExecutionLogger : IInterceptor
	{
        public ILogger Logger { get; set; }

		public void Intercept(IInvocation invocation)
		{
			// Every intercepted method is assumed to take an IDatabaseCommand as its first
			// argument, and this cast throws for any other argument.
			IDatabaseCommand command = (IDatabaseCommand)invocation.Arguments[0];

            if (invocation.Method.Name == "execute")
            {
				Logger.Debug(string.Format("Executing: {0} SQL: {1}", command.GetType(), PrepareSQL(command)));
            }

            try
			{
				invocation.Proceed();
			}
			catch (Exception ex)
			{
                Logger.Error(ex.Message);
                // A bare throw rethrows the exception with its original stack trace, so callers
                // still see the failure after it has been logged.
                throw;
			}
		}

        private string PrepareSQL(IDatabaseCommand command)
        {
            var query = Regex.Replace(command.getQuery(), @"\r\n", " ");
            var queryWithoutTabs = query.Replace("\t", " ");
            while (queryWithoutTabs.IndexOf("  ") > 0)
                queryWithoutTabs = queryWithoutTabs.Replace("  ", " ");
            SqlParameter[] parameters = command.getParameters();
            foreach (SqlParameter param in parameters)
            {
                // Plain text replacement: @Id also matches inside @IdList; a null Value is logged as ''.
                queryWithoutTabs = queryWithoutTabs.Replace(param.ParameterName, "'" + param.Value?.ToString() + "'");
            }
            return queryWithoutTabs;
        }
    }
}
