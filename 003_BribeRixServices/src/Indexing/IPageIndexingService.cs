/*
 * Declares indexing and deleting a single Models.Page in the search index.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IPageIndexingService
    {
        Task<Nest.IndexResponse> IndexPage(Models.Page page);

        Task<DeleteResponse> DeletePage(Models.Page page);
    }
}
