/*
 * A SQL Server repository whose execute and transact forward to the base class. The Intercept
 * attribute routes calls through CommandExecutionLogger once the container enables interception.
 */
using Autofac.Extras.DynamicProxy;
using IXVONO.Hub.Core.Database.Command;
using IXVONO.Hub.Core.Database.Repository;
using BribeRix.Database.Interceptors;

namespace BribeRix.Database
{
    [Intercept(typeof(CommandExecutionLogger))]
    public class Repository : IXVONO.Hub.Core.Database.Repository.SQLServer, IRepository
    {
        public Repository(string connectionString) : base(connectionString) {}

        public new void execute(IDatabaseCommand command)  { base.execute(command); }
        public new IScope  transact(IDatabaseCommand command) { return base.transact(command); }
    }
}
