/*
 * Fetches one employee's directory record, or one department, by ID. The employee query joins
 * Person, Employee, UserProfile and EmployeeDepartment into the columns EmployeeMapper reads,
 * while the department query feeds EmployeeDepartmentMapper. Both Result methods map the first row
 * and return null when none comes back.
 */
using BribeRix.Database.Command.AppSettings;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Directory
{
    /// <summary>
    /// The INNER JOIN keeps only persons with an Employee row, while the LEFT JOINs keep employees
    /// without a user profile or department. ISNULL(up.UserDisabled,0) = 0 then treats a missing
    /// profile as enabled: no profile gives NULL, read as 0, so the employee is kept, while
    /// UserDisabled 1 excludes the employee.
    /// </summary>
    public class FindEmployee : BaseCommand
    {
        protected int EmployeeID;

        public FindEmployee(IRepository Repository, int EmployeeID)
        {
            this.Repository = Repository;
            this.EmployeeID = EmployeeID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@EmployeeID", EmployeeID)
            };
        }

        public override string getQuery()
        {
            // FullName is built with +, so under SQL Server's default null handling a NULL first
            // or last name makes the whole FullName NULL. Timestamp uses ModifiedDate clamped
            // between the lower bound and now. It falls back to CreatedDate, clamped the same way,
            // only when ModifiedDate is NULL.
            return @"SELECT
			            p.personID,
			            p.firstName,
			            p.lastName,
			            p.FirstName + ' ' + p.LastName as FullName,
			            p.email,
                        CASE
	                        WHEN p.ModifiedDate BETWEEN '" + Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(p.ModifiedDate AS SMALLDATETIME)
	                        WHEN p.ModifiedDate < '" + Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        WHEN p.ModifiedDate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
                            WHEN p.CreatedDate IS NULL THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        WHEN p.CreatedDate BETWEEN '" + Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(p.CreatedDate AS SMALLDATETIME)
	                        WHEN p.CreatedDate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                        WHEN p.CreatedDate < '" + Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) ELSE CAST(GETDATE() AS SMALLDATETIME) END as Timestamp,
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
		            LEFT JOIN UserProfile up ON up.PersonID = p.PersonID
		            INNER JOIN Employee e ON e.PersonID = p.PersonID
                    LEFT JOIN EmployeeDepartment ed ON e.DepartmentID = ed.DepartmentID
                    WHERE e.EmployeeID = @EmployeeID
                    AND ISNULL(up.UserDisabled,0) = 0";
        }

        /// <summary>
        /// Only the first row is mapped. If the joins give several rows for one employee, for
        /// instance through several user profiles, the rest are ignored, and a disabled or unknown
        /// employee gives null.
        /// </summary>
        public Employee Result()
        {
            var model = new Employee();

            foreach (int i in this.results())
            {
                EmployeeMapper.From(model, this);
                return model;
            }

            return null;
        }
    }

    public class FindEmployeeDepartment : BaseCommand
    { 
        protected int DepartmentID;

        public FindEmployeeDepartment(IRepository Repository, int departmentID)
        {
            this.Repository = Repository;
            this.DepartmentID = departmentID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@DepartmentID", DepartmentID)
            };
        }

        public override string getQuery()
        {
            return @"SELECT 
                        DepartmentID as Id,
                        Department,
                        Advertise
                    FROM EmployeeDepartment
                    WHERE DepartmentID = @DepartmentID";
        }

        /// <summary>
        /// Returns null when no department has this ID. Advertise is read along with the name, and
        /// DepartmentID is aliased to Id for the mapper.
        /// </summary>
        public EmployeeDepartment Result()
        {
            var model = new EmployeeDepartment();

            foreach (int i in this.results())
            {
                EmployeeDepartmentMapper.From(model, this);
                return model;
            }

            return null;
        }
    }

}
