using System;

namespace BribeRix.Models
{
    /// <summary>
    /// model for an indexable asset: an application (with its Model, the kind of its content) or a page
    /// </summary>
    public class Asset
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public int AppTypeId { get; set; }
        public string Model { get; set; }
        public string AppFolder { get; set; }
        public string FilesFolder { get; set; }
        public int ParentSiteID { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int CreatedByID { get; set; }
    }
}
