using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for adding and removing single page documents.
    /// </summary>
    public interface IPageIndexingService
    {
        Task<Nest.IIndexResponse> IndexPage(Page page);

        Task<IDeleteResponse> DeletePage(Page page);
    }
}
