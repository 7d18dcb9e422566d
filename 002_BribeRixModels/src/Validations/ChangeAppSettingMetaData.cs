using System.ComponentModel.DataAnnotations;

namespace BribeRix.Models.Validations
{
    /// <summary>
    /// Validation attributes for ChangeAppSettingValidation: a change names its setting and gives a value
    /// </summary>
    public class ChangeAppSettingMetaData
    {
        [Required]
        public string Name { get; set; }
        [Required]
        public string Value { get; set; }
    }
}
