/*
 * Gives each command a single execute call that runs it through its repository and then reports
 * whether it succeeded.
 */
using IXVONO.Hub.Core.Database.Command;
using System.Data.SqlClient;

namespace BribeRix.Database.Command
{
    public abstract class BaseCommand : BaseDataTableCommand
    {
        /// <summary>
        /// Subclasses must set this before execute is called, because execute calls it without a
        /// null check.
        /// </summary>
        protected IRepository Repository;

        public bool execute()
        {
            Repository.execute(this);
            return isSuccess();
        }
    }
}
