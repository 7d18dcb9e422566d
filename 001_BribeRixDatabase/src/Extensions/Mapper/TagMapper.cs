/*
 * Fills a Tag from one row of five Int32 keys (ID, MenuID, TagID, CategoryID and ItemID), none of
 * them null-checked. No name or text is read.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class TagMapper
    {
        public static void From(this Tag model, IDataTable command)
        {
            model.ID = command.Get<Int32>("ID");
            model.MenuID = command.Get<Int32>("MenuID");
            model.TagID = command.Get<Int32>("TagID");
            model.CategoryID = command.Get<Int32>("CategoryID");
            model.ItemID = command.Get<Int32>("ItemID");
        }        
    }
}
