/*
 * Declares how AppBuilder items enter and leave the search index, either one item per call or in
 * bulk.
 */
using BribeRix.Models;
using Nest;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IAppBuilderIndexingService
    {
        /// <summary>
        /// Bulk calls accept any enumerable of items and return a single BulkResponse for the whole
        /// batch.
        /// </summary>
        Task<Nest.BulkResponse> BulkDeleteAppBuilderItems(IEnumerable<AppBuilder> items);

        Task<Nest.BulkResponse> BulkIndexAppBuilderItems(IEnumerable<AppBuilder> items);

        Task<Nest.IndexResponse> IndexAppBuilder(AppBuilder item);

        Task<DeleteResponse> DeleteAppBuilder(AppBuilder item);
    }
}
