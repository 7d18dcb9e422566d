using IXVONO.Hub.Core.Database.Command;

namespace BribeRix.Database
{
    /// <summary>
    /// Runs the commands against the database; Repository is the one in use.
    /// </summary>
    public interface IRepository
    {
        void execute(IDatabaseCommand command);
        IScope transact(IDatabaseCommand command);
    }
}
