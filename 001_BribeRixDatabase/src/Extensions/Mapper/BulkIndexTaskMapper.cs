/*
 * Fills a BulkIndexTask from one row. TaskEnd is optional and left as it was when null, and
 * neither date is converted to UTC.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class BulkIndexTaskMapper
    {
        public static void From(this BulkIndexTask model, IDataTable command)
        {
            model.ID = command.Get<Int32>("ID");
            model.Type = command.Get<String>("Type");
            model.TaskStart = command.Get<DateTime>("TaskStart");
            if (!command.IsNull("TaskEnd")) model.TaskEnd = command.Get<DateTime>("TaskEnd");
        }        
    }
}
