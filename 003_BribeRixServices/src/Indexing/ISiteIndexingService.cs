/*
 * Declares indexing and deleting a single Site in the search index.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface ISiteIndexingService
    {
        Task<Nest.IndexResponse> IndexSite(Site site);

        Task<DeleteResponse> DeleteSite(Site site);
    }
}
