/*
 * Copies a row that carries person, department, division and user-account columns alongside the
 * employee's own onto one Employee model. DivisionID, UserID and UserDisabled are the only guarded
 * columns. Every other column, including the many contact and description strings, is read
 * unconditionally.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class EmployeeMapper
    {
        public static void From(this Employee model, IDataTable command)
        {
            model.PersonID = command.Get<Int32>("PersonID");
            model.DepartmentID = command.Get<Int32>("DepartmentID");
            model.Department = command.Get<String>("Department");
            if (!command.IsNull("DivisionID")) model.DivisionID = command.Get<Int32>("DivisionID");
            model.FirstName = command.Get<String>("FirstName");
            model.LastName = command.Get<String>("LastName");
            model.Email = command.Get<String>("Email");
            if (!command.IsNull("UserID")) model.UserID = command.Get<Int32>("UserID");
            model.UserName = command.Get<string>("UserName");
            if (!command.IsNull("UserDisabled")) model.UserDisabled = command.Get<bool>("UserDisabled");
            // Id is read here separately from PersonID and UserID, and the model carries all three
            // keys.
            model.Id = command.Get<Int32>("Id");
            model.Title = command.Get<String>("Title");
            model.EmployeeNumber = command.Get<String>("EmployeeNumber");
            model.Location = command.Get<String>("Location");
            model.PhoneNumber = command.Get<String>("PhoneNumber");
            model.ExtLocal = command.Get<String>("ExtLocal");
            model.Fax = command.Get<String>("Fax");
            model.HomePhone = command.Get<String>("HomePhone");
            model.Cell = command.Get<String>("Cell");
            model.Pager = command.Get<String>("Pager");
            model.License = command.Get<String>("License");
            model.SkillSet = command.Get<String>("SkillSet");
            model.JobDesc = command.Get<String>("JobDesc");
            model.PersonalInfo = command.Get<String>("PersonalInfo");
            model.HtmlField = command.Get<String>("HtmlField");
            // Timestamp is read without a null check and then converted to UTC with
            // ToUniversalTime.
            model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
        }        
    }
}
