/*
 * Copies a page row onto a Page model. Id is read unconditionally, and every other column is
 * optional.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class PageMapper
    {
        public static void From(this Page model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            // ParentID and ParentSiteID are read independently, so either may be null without
            // affecting the other.
            if (!command.IsNull("ParentID")) model.ParentID = command.Get<Int32>("ParentID");
            if (!command.IsNull("UserID")) model.UserID = command.Get<Int32>("UserID");
            if (!command.IsNull("ParentSiteID")) model.ParentSiteID = command.Get<Int32>("ParentSiteID");
            if (!command.IsNull("Title")) model.Title = command.Get<String>("Title");
            if (!command.IsNull("Description")) model.Description = command.Get<String>("Description");
            // PageContent is copied whole as a string, with no size limit applied here.
            if (!command.IsNull("PageContent")) model.PageContent = command.Get<String>("PageContent");
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
        }        
    }
}
