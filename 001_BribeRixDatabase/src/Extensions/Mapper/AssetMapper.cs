/*
 * Copies an asset row onto an Asset model. Id, Type, Title, AppTypeId and Model are read
 * unconditionally, and the remaining columns only when they are non-null.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class AssetMapper
    {
        public static void From(this Asset model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            model.Type = command.Get<String>("Type");
            model.Title = command.Get<String>("Title");
            model.AppTypeId = command.Get<Int32>("AppTypeId");
            model.Model = command.Get<String>("Model");
            if (!command.IsNull("AppFolder")) model.AppFolder = command.Get<String>("AppFolder");
            if (!command.IsNull("FilesFolder")) model.FilesFolder = command.Get<String>("FilesFolder");
            if (!command.IsNull("ParentSiteID")) model.ParentSiteID = command.Get<Int32>("ParentSiteID");
            if (!command.IsNull("Description")) model.Description = command.Get<String>("Description");
            // Unlike the Timestamp columns in the other mappers, CreatedDate and ModifiedDate are
            // copied with no ToUniversalTime conversion, so their DateTimeKind is whatever Get
            // returns.
            if (!command.IsNull("CreatedDate")) model.CreatedDate = command.Get<DateTime>("CreatedDate");
            if (!command.IsNull("ModifiedDate")) model.ModifiedDate = command.Get<DateTime>("ModifiedDate");
            if (!command.IsNull("CreatedByID")) model.CreatedByID = command.Get<Int32>("CreatedByID");
        }        
    }
}
