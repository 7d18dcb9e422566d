/*
 * Fills an AppSetting's Name and Value from the current row's columns of the same names, with no
 * null checks.
 */
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class AppSettingMapper
    {
        public static void From(this AppSetting model, IDataTable command)
        {
            model.Name = command.Get<string>("Name");
            model.Value = command.Get<string>("Value");
        }        
    }
}
