using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for keeping library items in the index current.
    /// </summary>
    public interface ILibraryIndexingService
    {
        Task<Nest.IIndexResponse> IndexLibrary(Library libraryItem);

        Task<IDeleteResponse> DeleteLibrary(Library libraryItem);
    }
}
