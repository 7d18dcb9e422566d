/*
 * Reads every employee department, without filtering or sorting, and yields one EmployeeDepartment
 * per row.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;

namespace BribeRix.Database.Command.Directory
{
    public class ListEmployeeDepartment : BaseCommand
    {
        public ListEmployeeDepartment(IRepository Repository)
        {
            this.Repository = Repository;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { };
        }

        public override string getQuery()
        {
            // The query has no WHERE or ORDER BY, so all rows come back in whatever order the
            // server returns them.
            return @"SELECT 
                        DepartmentID as Id,
                        Department,
                        Advertise
                    FROM EmployeeDepartment";
        }

        /// <summary>
        /// As an iterator nothing runs until enumeration, and each row gets a fresh model.
        /// </summary>
        public IEnumerable<EmployeeDepartment> Result()
        {
            foreach (var i in this.results())
            {
                var model = new EmployeeDepartment();

                Database.Extensions.Mapper.EmployeeDepartmentMapper.From(model, this);

                yield return model;
            }
        }
    }
}
