/*
 * Copies a forum row onto a Forum model. Id is read unconditionally and every other column only
 * when it is non-null, with Timestamp converted to UTC.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class ForumMapper
    {
        public static void From(this Forum model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            if (!command.IsNull("UserID")) model.UserID = command.Get<Int32>("UserID");            
            if (!command.IsNull("Title")) model.Title = command.Get<String>("Title");
            if (!command.IsNull("Description")) model.Description = command.Get<String>("Description");
            if (!command.IsNull("DocDesc")) model.DocDesc = command.Get<String>("DocDesc");
            if (!command.IsNull("FileName")) model.FileName = command.Get<String>("FileName");
            // A null Timestamp skips the assignment entirely, so no conversion happens and the
            // model keeps its previous value.
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
            if (!command.IsNull("CategoryID")) model.CategoryID = command.Get<Int32>("CategoryID");            
        }        
    }
}
