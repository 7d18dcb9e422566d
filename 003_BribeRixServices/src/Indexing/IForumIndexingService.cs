/*
 * Declares indexing and deleting a single Forum in the search index.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IForumIndexingService
    {
        Task<Nest.IndexResponse> IndexForum(Forum forum);

        Task<DeleteResponse> DeleteForum(Forum forum);
    }
}
