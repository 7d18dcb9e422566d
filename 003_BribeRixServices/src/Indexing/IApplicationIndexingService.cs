/*
 * Declares adding one Application to the search index and removing it again, each as an async
 * call.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IApplicationIndexingService
    {
        Task<Nest.IndexResponse> IndexApplication(Application app);

        Task<DeleteResponse> DeleteApplication(Application app);
    }
}
