/*
 * Copies a library-catalogue row onto a Library model. Only Id is read unconditionally. Every
 * other column is assigned only when non-null, including the author name parts and the catalogue,
 * reference and library numbers. Those number columns are read as strings, so they are kept as
 * text rather than parsed.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class LibraryMapper
    {
        public static void From(this Library model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            if (!command.IsNull("UserID")) model.UserID = command.Get<Int32>("UserID");
            
            if (!command.IsNull("Title")) model.Title = command.Get<String>("Title");
            if (!command.IsNull("Location")) model.Location = command.Get<String>("Location");
            if (!command.IsNull("Description")) model.Description = command.Get<String>("Description");
            if (!command.IsNull("Auth_FirstName")) model.Auth_FirstName = command.Get<String>("Auth_FirstName");
            if (!command.IsNull("Auth_LastName")) model.Auth_LastName = command.Get<String>("Auth_LastName");
            if (!command.IsNull("Catalogue_Num")) model.Catalogue_Num = command.Get<String>("Catalogue_Num");
            if (!command.IsNull("Reference_Num")) model.Reference_Num = command.Get<String>("Reference_Num");
            if (!command.IsNull("Post")) model.Post = command.Get<String>("Post");
            if (!command.IsNull("Library_Num")) model.Library_Num = command.Get<String>("Library_Num");
            // Timestamp is converted to UTC with ToUniversalTime after it is read.
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<DateTime>("Timestamp").ToUniversalTime();
        }        
    }
}
