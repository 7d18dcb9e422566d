using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for adding and removing single form documents.
    /// </summary>
    public interface IFormIndexingService
    {
        Task<Nest.IIndexResponse> IndexForm(Form form);

        Task<IDeleteResponse> DeleteForm(Form form);
    }
}
