namespace BribeRix.Models
{
    /// <summary>
    /// FieldTypeID of an app builder field
    /// </summary>
    public enum AppBuilderFieldTypes
    {
        Name = 1
    }

    /// <summary>
    /// LinkType of an app builder field: where the item's link comes from
    /// </summary>
    public enum AppBuilderLinkTypes
    {
        LinkField = 1,
        UploadedFile = 2
    }
}
