using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for adding and removing a single site document.
    /// </summary>
    public interface ISiteIndexingService
    {
        /// <summary>
        /// Adds the site to the index, or replaces its existing document.
        /// </summary>
        Task<Nest.IIndexResponse> IndexSite(Site site);

        Task<IDeleteResponse> DeleteSite(Site site);
    }
}
