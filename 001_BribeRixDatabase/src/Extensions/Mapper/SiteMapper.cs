/*
 * Copies a site row onto a Site model. Id is read as Int32 and the HomeSite flag as bool, both
 * unconditionally, while Title, Description and Timestamp are optional and Timestamp is converted
 * to UTC.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class SiteMapper
    {
        public static void From(this Site model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");            
            model.HomeSite = command.Get<bool>("HomeSite");
            if (!command.IsNull("Title")) model.Title = command.Get<String>("Title");            
            if (!command.IsNull("Description")) model.Description = command.Get<String>("Description");
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
        }        
    }
}
