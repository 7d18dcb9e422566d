/*
 * Declares indexing and deleting a single Form in the search index.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IFormIndexingService
    {
        Task<Nest.IndexResponse> IndexForm(Form form);

        Task<DeleteResponse> DeleteForm(Form form);
    }
}
