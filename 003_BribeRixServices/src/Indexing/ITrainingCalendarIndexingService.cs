/*
 * Declares indexing and deleting a single TrainingCalendar entry in the search index, each
 * returning its NEST response asynchronously.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface ITrainingCalendarIndexingService
    {
        Task<Nest.IndexResponse> IndexTrainingCalendar(TrainingCalendar trainingCalendar);

        Task<DeleteResponse> DeleteTrainingCalendar(TrainingCalendar trainingCalendar);
    }
}
