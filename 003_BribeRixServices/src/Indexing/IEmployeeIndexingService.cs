/*
 * Declares employee indexing: bulk indexing of many employees, plus indexing and deleting one at a
 * time.
 */
using BribeRix.Models;
using Nest;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IEmployeeIndexingService
    {
        /// <summary>
        /// Bulk indexing has no bulk-delete counterpart here.
        /// </summary>
        Task<Nest.BulkResponse> BulkIndexEmployees(IEnumerable<Employee> employees);

        Task<IndexResponse> IndexEmployee(Employee employee);

        Task<DeleteResponse> DeleteEmployee(Employee employee);
    }
}
