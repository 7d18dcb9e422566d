/*
 * Copies an event row onto an Event model. Id is the only unconditional read. Each remaining
 * column, from the owner and text fields to the category pair, is assigned only when non-null, and
 * Timestamp is converted to UTC before it is assigned.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class EventMapper
    {
        public static void From(this Event model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            if (!command.IsNull("UserID")) model.UserID = command.Get<Int32>("UserID");            
            if (!command.IsNull("Title")) model.Title = command.Get<String>("Title");
            if (!command.IsNull("Description")) model.Description = command.Get<String>("Description");
            if (!command.IsNull("OneLineDesc")) model.OneLineDesc = command.Get<String>("OneLineDesc");
            if (!command.IsNull("DocDesc")) model.DocDesc = command.Get<String>("DocDesc");
            if (!command.IsNull("FileName")) model.FileName = command.Get<String>("FileName");
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
            if (!command.IsNull("CategoryID")) model.CategoryID = command.Get<Int32>("CategoryID");
            // SubCategoryID is copied independently of CategoryID.
            if (!command.IsNull("SubCategoryID")) model.SubCategoryID = command.Get<Int32>("SubCategoryID");            
        }        
    }
}
