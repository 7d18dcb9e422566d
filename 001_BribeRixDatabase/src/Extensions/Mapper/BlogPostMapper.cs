/*
 * Copies a blog-post row onto a BlogPost model. Id and BlogID are read unconditionally, and every
 * other column is set only when it is non-null.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class BlogPostMapper
    {
        public static void From(this BlogPost model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            model.BlogID = command.Get<Int32>("BlogID");
            
            if (!command.IsNull("UserID")) model.UserID = command.Get<Int32>("UserID");
            if (!command.IsNull("BlogTitle")) model.BlogTitle = command.Get<String>("BlogTitle");
            if (!command.IsNull("Description")) model.Description = command.Get<String>("Description");
            if (!command.IsNull("FileName")) model.FileName = command.Get<String>("FileName");
            // Display and Pending arrive as Int32 values, not bool.
            if (!command.IsNull("Display")) model.Display = command.Get<Int32>("Display");
            if (!command.IsNull("Title")) model.Title = command.Get<String>("Title");
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
            if (!command.IsNull("PostBody")) model.PostBody = command.Get<String>("PostBody");
            // Published, unlike Timestamp above, skips ToUniversalTime, so the two dates on one
            // BlogPost can carry different DateTimeKind values and offsets.
            if (!command.IsNull("Published")) model.Published = command.Get<DateTime>("Published");
            if (!command.IsNull("Pending")) model.Pending = command.Get<Int32>("Pending");
        }        
    }
}
