using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class GraphicAppMapper
    {
        /// <summary>
        /// Only Id is required; the others, including Timestamp converted to UTC, are copied only
        /// when not null.
        /// </summary>
        public static void From(this GraphicApp model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            if (!command.IsNull("UserID")) model.UserID = command.Get<Int32>("UserID");
            if (!command.IsNull("CategoryID")) model.CategoryID = command.Get<Int32>("CategoryID");
            if (!command.IsNull("Title")) model.Title = command.Get<String>("Title");
            if (!command.IsNull("Description")) model.Description = command.Get<String>("Description");
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
            if (!command.IsNull("Caption")) model.Caption = command.Get<String>("Caption");
            if (!command.IsNull("Instructions")) model.Instructions = command.Get<String>("Instructions");
            if (!command.IsNull("Author")) model.Author = command.Get<String>("Author");
            if (!command.IsNull("CopyrightNotice")) model.CopyrightNotice = command.Get<String>("CopyrightNotice");

        }        
    }
}
