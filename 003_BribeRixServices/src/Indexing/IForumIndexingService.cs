using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for adding and removing single forum documents.
    /// </summary>
    public interface IForumIndexingService
    {
        Task<Nest.IIndexResponse> IndexForum(Forum forum);

        Task<IDeleteResponse> DeleteForum(Forum forum);
    }
}
