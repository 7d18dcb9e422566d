/*
 * Copies a job-posting row onto a Job model. Every column from JobPostingNumber through CategoryID
 * is read without a null check. UserID and Timestamp are guarded, and Timestamp is converted to
 * UTC.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class JobMapper
    {
        public static void From(this Job model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");            
            
            model.JobPostingNumber = command.Get<String>("JobPostingNumber");
            model.Title = command.Get<String>("Title");
            model.Company = command.Get<String>("Company");
            model.Division = command.Get<String>("Division");
            model.Department = command.Get<String>("Department");
            model.Qualifications = command.Get<String>("Description");
            model.Hours = command.Get<String>("Hours");
            model.Salary = command.Get<String>("Salary");
            model.Comments = command.Get<String>("Comments");
            model.LinkDesc = command.Get<String>("LinkDesc");
            model.DocDesc = command.Get<String>("DocDesc");
            // CategoryID is an unguarded Int32 read here, unlike in the Form or Event mappers,
            // where it is read only when non-null.
            model.CategoryID = command.Get<Int32>("CategoryID");
            
            if (!command.IsNull("UserID")) model.UserID = command.Get<Int32>("UserID");
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
        }        
    }
}
