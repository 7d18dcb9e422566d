using System;
using Nest;

namespace BribeRix.Models
{
    /// <summary>
    /// Graphics model
    /// </summary>
    public class GraphicApp
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public int CategoryID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Instructions { get; set; }
        public string Author { get; set; }
        public string CopyrightNotice { get; set; }
        public DateTime Timestamp { get; set; }
        public string Caption { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        public string[] Tags { get; set; }

        /// <summary>
        /// The underscore fields follow the normalized searchable-field naming described in Site.
        /// </summary>
        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }
    }
}
