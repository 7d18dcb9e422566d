/*
 * Copies one bulk-index history row onto the model. Every column except Errors is read without a
 * null check, and Errors is left untouched when it is null.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class BulkIndexTaskHistoryMapper
    {
        public static void From(this BulkIndexTaskHistory model, IDataTable command)
        {
            model.BulkIndexTaskID = command.Get<Int32>("BulkIndexTaskID");
            model.AssetID = command.Get<Int32>("AssetID");
            model.ItemCount = command.Get<Int32>("ItemCount");
            model.ETag = command.Get<String>("ETag");
            if (!command.IsNull("Errors")) model.Errors = command.Get<String>("Errors");
            // ErrorCount is read on its own, so nothing here ties the count to the Errors text.
            model.ErrorCount = command.Get<Int32>("ErrorCount");
        }        
    }
}
