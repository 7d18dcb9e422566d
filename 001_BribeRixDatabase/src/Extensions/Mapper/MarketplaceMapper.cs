/*
 * Copies a marketplace listing row onto a Marketplace model. Id is read unconditionally. UserID,
 * CategoryID, the title and description text, Timestamp and Comments are each set only when
 * non-null, with Timestamp converted to UTC.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class MarketplaceMapper
    {
        public static void From(this Marketplace model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            if (!command.IsNull("UserID")) model.UserID = command.Get<Int32>("UserID");
            if (!command.IsNull("CategoryID")) model.CategoryID = command.Get<Int32>("CategoryID");
            if (!command.IsNull("Title")) model.Title = command.Get<String>("Title");
            if (!command.IsNull("OneLineDesc")) model.OneLineDesc = command.Get<String>("OneLineDesc");
            if (!command.IsNull("Description")) model.Description = command.Get<String>("Description");
            // ToUniversalTime shifts a value of Local or Unspecified kind by the host's UTC
            // offset.
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
            if (!command.IsNull("Comments")) model.Comments = command.Get<String>("Comments");
        }        
    }
}
