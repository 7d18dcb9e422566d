/*
 * Declares indexing and deleting one Library item at a time in the search index.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface ILibraryIndexingService
    {
        Task<Nest.IndexResponse> IndexLibrary(Library libraryItem);

        Task<DeleteResponse> DeleteLibrary(Library libraryItem);
    }
}
