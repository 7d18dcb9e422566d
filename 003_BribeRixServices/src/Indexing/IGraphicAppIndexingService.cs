using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for keeping graphic app items in the index current.
    /// </summary>
    public interface IGraphicAppIndexingService
    {
        Task<Nest.IIndexResponse> IndexGraphicApp(GraphicApp item);

        Task<IDeleteResponse> DeleteGraphicApp(GraphicApp item);
    }
}
