/*
 * Declares indexing and deleting one support-desk Ticket at a time in the search index.
 */
using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface ISupportDeskIndexingService
    {
        Task<Nest.IndexResponse> IndexTicket(Ticket ticket);

        Task<DeleteResponse> DeleteTicket(Ticket ticket);
    }
}
