/*
 * Declares indexing and deleting one Event at a time in the search index.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IEventIndexingService
    {
        Task<Nest.IndexResponse> IndexEvent(Event singleEvent);

        Task<DeleteResponse> DeleteEvent(Event singleEvent);
    }
}
