/*
 * Name and value string pair for one setting; ChangeAppSettingValidation extends it.
 */
namespace BribeRix.Models
{
    public class AppSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
