using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for keeping marketplace items in the index current.
    /// </summary>
    public interface IMarketplaceIndexingService
    {
        Task<Nest.IIndexResponse> IndexMarketplace(Marketplace Item);

        Task<IDeleteResponse> DeleteMarketplace(Marketplace Item);
    }
}
