/*
 * Copies an application row onto an Application model. Id, AppFolder, Title, Description and Link
 * are read without null checks. The remaining columns are assigned only when non-null and
 * otherwise keep their prior values.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class ApplicationMapper
    {
        public static void From(this Application model, IDataTable command)
        {
            model.Id = command.Get<System.Int32>("Id");
            model.AppFolder = command.Get<System.String>("AppFolder");
            model.Title = command.Get<System.String>("Title");
            if (!command.IsNull("FilesFolder")) model.FilesFolder = command.Get<System.String>("FilesFolder");
            if (!command.IsNull("FileLinkTarget")) model.FileLinkTarget = command.Get<System.String>("FileLinkTarget");
            if (!command.IsNull("ParentSiteID")) model.ParentSiteID = command.Get<System.Int32>("ParentSiteID");
            if (!command.IsNull("BaseAssetID")) model.BaseAssetID = command.Get<System.Int32>("BaseAssetID");
            model.Description = command.Get<System.String>("Description");
            model.Link = command.Get<System.String>("Link");
            // ToUniversalTime shifts a value of Local or Unspecified kind by the machine's UTC
            // offset before the value reaches the model.
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<System.DateTime>("Timestamp").ToUniversalTime();
            if (!command.IsNull("UserID")) model.UserID = command.Get<System.Int32>("UserID");
        }        
    }
}
