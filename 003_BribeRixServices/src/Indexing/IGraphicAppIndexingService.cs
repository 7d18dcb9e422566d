/*
 * Declares indexing and deleting one GraphicApp item at a time in the search index.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IGraphicAppIndexingService
    {
        Task<Nest.IndexResponse> IndexGraphicApp(GraphicApp item);

        Task<DeleteResponse> DeleteGraphicApp(GraphicApp item);
    }
}
