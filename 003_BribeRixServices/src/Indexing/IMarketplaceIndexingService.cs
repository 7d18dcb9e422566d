/*
 * Declares indexing and deleting a single Marketplace item; the parameter name Item is
 * capitalised.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IMarketplaceIndexingService
    {
        Task<Nest.IndexResponse> IndexMarketplace(Marketplace Item);

        Task<DeleteResponse> DeleteMarketplace(Marketplace Item);
    }
}
