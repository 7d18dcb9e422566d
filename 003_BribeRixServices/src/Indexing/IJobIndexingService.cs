/*
 * Declares indexing and deleting a single Models.Job in the search index.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IJobIndexingService
    {
        Task<Nest.IndexResponse> IndexJob(Models.Job job);

        Task<DeleteResponse> DeleteJob(Models.Job job);
    }
}
