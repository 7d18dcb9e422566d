/*
 * Copies a link row onto an AppBuilderLink. Id and LinkAddress are read unconditionally, while
 * MenuID, ItemID and LinkText are set only when their columns are non-null and otherwise keep the
 * model's current values.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class AppBuilderLinkMapper
    {
        public static void From(this AppBuilderLink model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");            
            
            if (!command.IsNull("MenuID")) model.MenuID = command.Get<Int32>("MenuID");
            if (!command.IsNull("ItemID")) model.ItemID = command.Get<Int32>("ItemID");            
            model.LinkAddress = command.Get<String>("LinkAddress");
            if (!command.IsNull("LinkText")) model.LinkText = command.Get<String>("LinkText");
        }        
    }
}
