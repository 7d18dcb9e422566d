/*
 * Plain data holder for one configurable app builder field, carrying its menu id, label, layout
 * sizes, sort settings, validation regex, hint and notification text as settable properties; it
 * has no logic, so every rule about these values lives in code that reads them.
 */
namespace BribeRix.Models
{
    /// <summary>
    /// model for app builder data fields
    /// </summary>
    public class AppBuilderField
    {
        public int Id { get; set; }
        public int MenuID { get; set; }
        public string Label { get; set; }
        public int SortOrder { get; set; }
        public int FieldTypeID { get; set; }
        public int Size { get; set; }
        public int MaxChars { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Cols { get; set; }
        public int Rows { get; set; }
        public int DropDownID { get; set; }
        public int ShowTime { get; set; }
        public int CalDefaultAddDays { get; set; }
        public string Regex { get; set; }
        /// <summary>
        /// Required, Disabled, Searchable, Hidden and Deleted are typed int rather than bool, so
        /// readers must compare values, and an unset one reads as 0.
        /// </summary>
        public int Required { get; set; }
        public int Disabled { get; set; }
        public int Searchable { get; set; }
        public int Hidden { get; set; }
        public int DisplaySortOrder { get; set; }
        public int DisplaySortDirection { get; set; }
        public int SearchSortOrder { get; set; }
        public int SearchSortDirection { get; set; }
        public int Deleted { get; set; }
        public string FieldHint { get; set; }
        public int EmployeeNotify { get; set; }
        public string EmployeeNotifyMsg { get; set; }
        public int EmployeeNotifyMsgEditable { get; set; }
        public byte LinkType { get; set; }
        /// <summary>
        /// Nullable, unlike the other ids, so a field with no linked field can hold null instead of
        /// 0.
        /// </summary>
        public int? LinkFieldID { get; set; }
        public string EmployeeNotifySubj { get; set; }
    }
}
