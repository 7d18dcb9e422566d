/*
 * Copies a form row onto a Form model. Id, Title and FormTypeID are read unconditionally, the rest
 * only when their columns are non-null, and Timestamp is converted to UTC.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class FormMapper
    {
        public static void From(this Form model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            model.Title = command.Get<String>("Title");
            model.FormTypeID = command.Get<Int32>("FormTypeID");
            
            if (!command.IsNull("UserID")) model.UserID = command.Get<Int32>("UserID");
            if (!command.IsNull("FileName")) model.FileName = command.Get<String>("FileName");
            if (!command.IsNull("Keywords")) model.Keywords = command.Get<String>("Keywords");
            if (!command.IsNull("Link")) model.Link = command.Get<String>("Link");
            if (!command.IsNull("OneLineDesc")) model.OneLineDesc = command.Get<String>("OneLineDesc");
            if (!command.IsNull("OneLineDesc")) model.Description = command.Get<String>("OneLineDesc");
            if (!command.IsNull("CategoryID")) model.CategoryID = command.Get<Int32>("CategoryID");
            
            // ToUniversalTime treats an Unspecified-kind value as local time, so the stored value
            // shifts by the host's UTC offset.
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
        }        
    }
}
