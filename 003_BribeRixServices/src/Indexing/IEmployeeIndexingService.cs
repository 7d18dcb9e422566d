using BribeRix.Models;
using Nest;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for keeping employee documents in the index current.
    /// </summary>
    public interface IEmployeeIndexingService
    {
        /// <summary>
        /// Sends all employees in one bulk request, so a full directory reload needs one call.
        /// </summary>
        Task<Nest.IBulkResponse> BulkIndexEmployees(IEnumerable<Employee> employees);

        Task<IIndexResponse> IndexEmployee(Employee employee);

        Task<IDeleteResponse> DeleteEmployee(Employee employee);
    }
}
