using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using static BribeRix.Database.Command.AppSettings.Constants;

namespace BribeRix.Database.Command.Directory
{
    /// <summary>
    /// Lists every employee whose linked user profile is not disabled, with the department name and
    /// a clamped timestamp.
    /// </summary>
    public class ListEmployee : BaseCommand
    {
        public ListEmployee(IRepository Repository)
        {
            this.Repository = Repository;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { };
        }

        public override string getQuery()
        {
            // The CASE branches are tried in order. A ModifiedDate in range wins. An out-of-range
            // ModifiedDate is clamped to the lower bound or to now. CreatedDate is only consulted
            // when ModifiedDate is null. A null CreatedDate after that falls to the lower bound.
            // ISNULL in the WHERE keeps employees with no UserProfile row. The LEFT JOIN gives
            // them a null UserDisabled, which counts as enabled.
            return $@"SELECT
			            p.personID,
			            p.firstName,
			            p.lastName,
			            p.FirstName + ' ' + p.LastName as FullName,
			            p.email,
                        CASE
	                        WHEN p.ModifiedDate BETWEEN '{LowerBoundAcceptableDate}' and GETDATE() THEN CAST(p.ModifiedDate AS SMALLDATETIME)
	                        WHEN p.ModifiedDate < '{LowerBoundAcceptableDate}' THEN CAST('{LowerBoundAcceptableDate}' AS SMALLDATETIME)
	                        WHEN p.ModifiedDate > GETDATE() THEN CAST(GETDATE()     AS SMALLDATETIME)
	                        WHEN p.CreatedDate IS NULL THEN CAST('{LowerBoundAcceptableDate}' AS SMALLDATETIME)
	                        WHEN p.CreatedDate BETWEEN '{LowerBoundAcceptableDate}' and GETDATE() THEN CAST(p.CreatedDate AS SMALLDATETIME)
	                        WHEN p.CreatedDate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                        WHEN p.CreatedDate < '{LowerBoundAcceptableDate}' THEN CAST('{LowerBoundAcceptableDate}' AS SMALLDATETIME)
	                        ELSE CAST(GETDATE() AS SMALLDATETIME)
                        END as Timestamp,
			            up.userId,
			            up.username,
			            up.userDisabled,
			            e.EmployeeID as Id,
                        ed.Department,
                        e.DepartmentID,
                        e.DivisionID,
			            e.Title,
			            e.EmployeeNumber,
			            e.Location,
			            e.PhoneNumber,
			            e.ExtLocal,
			            e.Fax,
			            e.HomePhone,
			            e.Cell,
			            e.Pager,
			            e.License,
			            e.SkillSet,
			            e.JobDesc,
			            e.PersonalInfo,
			            e.HTMLField
                    FROM Person p
                    INNER JOIN Employee e ON e.PersonID = p.PersonID
			            LEFT JOIN UserProfile up ON up.PersonID = p.PersonID
                    LEFT JOIN EmployeeDepartment ed ON e.DepartmentID = ed.DepartmentID
                    WHERE ISNULL(up.UserDisabled,0) = 0";
        }

        /// <summary>
        /// This is lazy. Rows are read and mapped only as the caller enumerates, and each row gets
        /// a new Employee.
        /// </summary>
        public IEnumerable<Employee> Result()
        {
            foreach (var i in this.results())
            {
                var model = new Employee();

                Database.Extensions.Mapper.EmployeeMapper.From(model, this);

                yield return model;
            }
        }
    }
}
