/*
 * Reads every employee division with its department id and advertise flag, without filtering, and
 * yields one EmployeeDivision per row.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;

namespace BribeRix.Database.Command.Directory
{
    public class ListEmployeeDivision : BaseCommand
    {
        public ListEmployeeDivision(IRepository Repository)
        {
            this.Repository = Repository;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { };
        }

        public override string getQuery()
        {
            // The columns and the Id alias are the same as in FindEmployeeDivision's query,
            // without the DivisionID filter. Without an ORDER BY, the row order is not fixed.
            return @"SELECT
                        DivisionID as Id,
                        Division,
                        DepartmentID,
                        Advertise
                    FROM EmployeeDivision";
        }

        /// <summary>
        /// As an iterator this is lazy, and each row becomes its own EmployeeDivision through the
        /// mapper.
        /// </summary>
        public IEnumerable<EmployeeDivision> Result()
        {
            foreach (var i in this.results())
            {
                var model = new EmployeeDivision();

                Database.Extensions.Mapper.EmployeeDivisionMapper.From(model, this);

                yield return model;
            }
        }
    }
}
