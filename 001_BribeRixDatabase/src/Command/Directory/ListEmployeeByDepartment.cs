/*
 * Lists the enabled employees of one department or one division. Both classes bind a single ID and
 * run FindEmployee's Person, Employee and UserProfile join, but without the EmployeeDepartment
 * join, so these rows have no Department column. Each row is streamed through EmployeeMapper into
 * a new Employee.
 */
using BribeRix.Database.Command.AppSettings;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Directory
{
    public class ListEmployeeByDepartment : BaseCommand
    {
        protected int DepartmentID;

        public ListEmployeeByDepartment(IRepository Repository, int DepartmentID)
        {
            this.Repository = Repository;
            this.DepartmentID = DepartmentID;
        }

        public override SqlParameter[] getParameters()
        {
            // The ID is bound as a parameter, and there is no AppID, so every call reads the same
            // Person and Employee tables.
            return new SqlParameter[] 
            {
                new SqlParameter("@DepartmentID", DepartmentID)
            };
        }

        public override string getQuery()
        {
            // INNER JOIN Employee limits rows to people with an employee record, and the LEFT JOIN
            // to UserProfile keeps those without a profile. ISNULL(up.UserDisabled,0) = 0 treats a
            // missing profile as enabled and drops rows whose UserDisabled is non-zero. Timestamp
            // uses ModifiedDate clamped between the lower bound and now, then CreatedDate when
            // ModifiedDate is NULL. For example, a NULL ModifiedDate with a CreatedDate next week
            // becomes GETDATE().
            return @"SELECT
			            p.personID,
			            p.firstName,
			            p.lastName,
			            p.FirstName + ' ' + p.LastName as FullName,
			            p.email,
                        CASE
	                        WHEN p.ModifiedDate BETWEEN '" + Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(p.ModifiedDate AS SMALLDATETIME)
	                        WHEN p.ModifiedDate < '" + Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        WHEN p.ModifiedDate > GETDATE() THEN CAST(GETDATE()     AS SMALLDATETIME)
	                        WHEN p.CreatedDate IS NULL THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        WHEN p.CreatedDate BETWEEN '" + Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(p.CreatedDate AS SMALLDATETIME)
	                        WHEN p.CreatedDate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                        WHEN p.CreatedDate < '" + Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        ELSE CAST(GETDATE() AS SMALLDATETIME)
                        END as Timestamp,
			            up.userId,
			            up.username,
			            up.userDisabled,
			            e.EmployeeID as Id,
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
                    WHERE ISNULL(up.UserDisabled,0) = 0
                    AND e.DepartmentID = @DepartmentID";
        }

        /// <summary>
        /// This is an iterator, so results() is first called only when the caller starts
        /// enumerating, and each row gets a fresh Employee because the yielded objects stay with
        /// the caller. A department with no enabled employees yields an empty sequence rather than
        /// null.
        /// </summary>
        public IEnumerable<Employee> Result()
        {
            foreach (int i in this.results())
            {
                var model = new Employee();
                EmployeeMapper.From(model, this);

                yield return model;
            }

            yield break;
        }
    }

    /// <summary>
    /// Identical to ListEmployeeByDepartment except that it filters on e.DivisionID. A change to
    /// the column list or joins needs making in both classes, and in FindEmployee, to keep
    /// EmployeeMapper's input consistent.
    /// </summary>
    public class ListEmployeeByDivision : BaseCommand
    { 
        protected int DivisionID;

        public ListEmployeeByDivision(IRepository Repository, int DivisionID)
        {
            this.Repository = Repository;
            this.DivisionID = DivisionID;
        }

        public override SqlParameter[] getParameters()
        {
            // DivisionID is the only bound value; no table name depends on the caller.
            return new SqlParameter[] 
            {
                new SqlParameter("@DivisionID", DivisionID)
            };
        }

        public override string getQuery()
        {
            // A person with several UserProfile rows can appear more than once, since each
            // matching profile adds a row, and the disabled filter is applied to each joined row
            // separately.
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
                    WHERE ISNULL(up.UserDisabled,0) = 0
                    AND e.DivisionID = @DivisionID";
        }

        /// <summary>
        /// Uses the same lazy, one-model-per-row enumeration as the department list. If the caller
        /// stops early, later rows are never mapped.
        /// </summary>
        public IEnumerable<Employee> Result()
        {
            foreach (int i in this.results())
            {
                var model = new Employee();
                EmployeeMapper.From(model, this);

                yield return model;
            }

            yield break;
        }
    }

}
