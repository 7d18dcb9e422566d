using BribeRix.Models;
using Nest;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for keeping AppBuilder items in the search index in step with their source.
    /// </summary>
    public interface IAppBuilderIndexingService
    {
        /// <summary>
        /// Bulk methods send the whole set in one bulk request; the response reports the outcome of
        /// each item.
        /// </summary>
        Task<Nest.IBulkResponse> BulkDeleteAppBuilderItems(IEnumerable<AppBuilder> items);

        Task<Nest.IBulkResponse> BulkIndexAppBuilderItems(IEnumerable<AppBuilder> items);

        /// <summary>
        /// Single-item methods add or replace, or remove, one AppBuilder document.
        /// </summary>
        Task<Nest.IIndexResponse> IndexAppBuilder(AppBuilder item);

        Task<IDeleteResponse> DeleteAppBuilder(AppBuilder item);
    }
}
