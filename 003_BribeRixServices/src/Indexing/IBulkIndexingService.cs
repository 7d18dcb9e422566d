using BribeRix.Models;
using Nest;
using System.Linq;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for working through the persisted queue of pending bulk index work.
    /// </summary>
    public interface IBulkIndexingService
    {
        /// <summary>
        /// Indexes the items described by the given BulkIndexTask in one bulk request.
        /// </summary>
        Task<BulkResponse> BulkIndexAll(BulkIndexTask task);

        /// <summary>
        /// Removes all persisted items from the BulkIndexTask.
        /// </summary>
        Task<BulkResponse> BulkDeleteAll();

        /// <summary>
        /// Determines if there are bulk items that need to be processed.
        /// </summary>
        bool HasItems();
    }
}
