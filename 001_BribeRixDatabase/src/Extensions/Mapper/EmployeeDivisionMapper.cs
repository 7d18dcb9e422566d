/*
 * Fills an EmployeeDivision from one row. Only DepartmentID is optional, so a division row with a
 * null department leaves that property at its prior value.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class EmployeeDivisionMapper
    {
        public static void From(this EmployeeDivision model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            model.Division = command.Get<String>("Division");
            if (!command.IsNull("DepartmentID")) model.DepartmentID = command.Get<Int32>("DepartmentID");
            model.Advertise = command.Get<String>("Advertise");
        }        
    }
}
