/*
 * Fills a Category's Id and Name from the current row, with no null checks on either column.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class CategoryMapper
    {
        public static void From(this Category model, IDataTable command)
        {
            model.Id = command.Get<Int32>("Id");
            model.Name = command.Get<String>("Name");
        }        
    }
}
