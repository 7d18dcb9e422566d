/*
 * Fills an EmployeeDepartment's Id, Department and Advertise from one row. None of the three
 * columns is null-checked, and Advertise is read as a string.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class EmployeeDepartmentMapper
    {
        public static void From(this EmployeeDepartment model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            model.Department = command.Get<String>("Department");
            model.Advertise = command.Get<String>("Advertise");
        }        
    }
}
