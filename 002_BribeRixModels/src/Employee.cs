/*
 * Models the employee directory with department and division lookup rows, plus an Employee record
 * that adds contact details, a Breadcrumb path, tags and a CompletionField for a Nest-backed
 * index. A division carries a DepartmentID, and an employee carries both DepartmentID and a
 * nullable DivisionID. None of the three classes has logic apart from the computed FullName.
 */
using Nest;
using System;

namespace BribeRix.Models
{
    public class EmployeeDepartment
    {
        public int Id { get; set; }
        public string Department { get; set; }
        public string Advertise { get; set; }
    }
    public class EmployeeDivision
    {
        public int Id { get; set; }
        public string Division { get; set; }
        public int DepartmentID { get; set; }
        public string Advertise { get; set; }
    }
    /// <summary>
    /// model for `Employee Directory` app
    /// </summary>
    public class Employee
    {
        /// <summary>
        /// PersonID, UserID and Id are separate integer properties, and nothing in this class ties
        /// them together.
        /// </summary>
        public int PersonID { get; set; }
        public int DepartmentID { get; set; }
        public string Department { get; set; }
        /// <summary>
        /// Nullable, so an employee outside any division holds null, not 0.
        /// </summary>
        public int? DivisionID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Recomputed on every read and has no setter: "Ann" and "Roe" give "Ann Roe", and a null
        /// part becomes empty, so a null FirstName gives " Roe".
        /// </summary>
        public string FullName => FirstName + " " + LastName;
        public string Email { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public bool UserDisabled { get; set; }
        public int Id { get; set; }
        public int AppId { get; set; }
        public string Title { get; set; }
        public string EmployeeNumber { get; set; }
        public string Location { get; set; }
        public string PhoneNumber { get; set; }
        public string ExtLocal { get; set; }
        public string Fax { get; set; }
        public string HomePhone { get; set; }
        public string Cell { get; set; }
        public string Pager { get; set; }
        public string License { get; set; }
        public string SkillSet { get; set; }
        public string JobDesc { get; set; }
        public string PersonalInfo { get; set; }
        public string HtmlField { get; set; }
        public DateTime Timestamp { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        public string[] Tags { get; set; }

        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }
    }
}
