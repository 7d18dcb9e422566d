/*
 * Declares finding an application setting by name and changing one from a model.
 */
using BribeRix.Database;
using BribeRix.Database.Command.AppSettings;
using BribeRix.Models;

namespace BribeRix.Services
{
    public interface IAppSettingService 
    {
        AppSetting FindAppSetting(string Name);
        AppSetting ChangeAppSetting(AppSetting model);
    }
}
