/*
 * Adds no members to AppSetting; MetadataType attaches the validation attributes from
 * ChangeAppSettingMetaData.
 */
using System.ComponentModel.DataAnnotations;

namespace BribeRix.Models.Validations
{
    [MetadataType(typeof(ChangeAppSettingMetaData))]
    public class ChangeAppSettingValidation : AppSetting
    {
    }
}
