/*
 * Declares indexing and deleting a single CompanyStore item. The delete parameter is named app.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface ICompanyStoreIndexingService
    {
        Task<Nest.IndexResponse> IndexCompanyStore(CompanyStore item);

        Task<DeleteResponse> DeleteCompanyStore(CompanyStore app);
    }
}
