/*
 * Copies one app-builder row onto an AppBuilder model. Only Id is read without a null check, and
 * each other column is assigned only when it is non-null. Timestamp goes through ToUniversalTime,
 * which treats an Unspecified-kind value as local time and shifts it by the machine's UTC offset.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class AppBuilderMapper
    {
        public static void From(this AppBuilder model, IDataTable command)
        {
            model.Id = command.Get<System.Int32>("Id");
            if (!command.IsNull("Title")) model.Title = command.Get<System.String>("Title");
            if (!command.IsNull("Description")) model.Description = command.Get<System.String>("Description");
            if (!command.IsNull("CategoryID")) model.CategoryID = command.Get<System.Int32>("CategoryID");
            if (!command.IsNull("FileUploadID")) model.FileUploadID = command.Get<System.Int32>("FileUploadID");
            if (!command.IsNull("UserID")) model.UserID = command.Get<System.Int32>("UserID");
            if (!command.IsNull("FileName")) model.FileName = command.Get<System.String>("FileName");
            if (!command.IsNull("FileType")) model.FileType = command.Get<System.String>("FileType");
            // A value that already has Utc kind passes through unchanged.
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<System.DateTime>("Timestamp").ToUniversalTime();
        }        
    }
}
