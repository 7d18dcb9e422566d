/*
 * Looks up one employee division by its id and maps it into an EmployeeDivision, or returns null
 * when no row matches.
 */
using System.Data.SqlClient;
using BribeRix.Models;

namespace BribeRix.Database.Command.Directory
{
    public class FindEmployeeDivision : BaseCommand
    {
        protected int DivisionID;
        public FindEmployeeDivision(IRepository Repository, int DivisionID)
        {
            this.Repository = Repository;
            this.DivisionID = DivisionID;
        }

        public override SqlParameter[] getParameters()
        {
            return new[]
            {
                new SqlParameter("@DivisionID", this.DivisionID),
            };
        }

        /// <summary>
        /// DivisionID is aliased as Id, matching the columns that ListEmployeeDivision selects for
        /// the same mapper.
        /// </summary>
        public override string getQuery()
        {
            return @"SELECT 
                        DivisionID as Id,
                        Division,
                        DepartmentID,
                        Advertise
                    FROM EmployeeDivision
                    WHERE DivisionID = @DivisionID";
        }

        /// <summary>
        /// Returning inside the loop stops reading after the first matching row.
        /// </summary>
        public EmployeeDivision Result()
        {
            var result = new EmployeeDivision();
            foreach (var i in base.results())
            {
                Database.Extensions.Mapper.EmployeeDivisionMapper.From(result, this);
                return result;
            }

            return null;
        }
    }
}
