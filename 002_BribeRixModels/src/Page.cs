/*
 * Flat model of a content page for a Nest-backed search index, with page content, a Breadcrumb
 * path, tags and a CompletionField; it has no logic.
 */
using Nest;
using System;

namespace BribeRix.Models
{
    public class Page
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so a page with no parent holds null instead of 0.
        /// </summary>
        public int? ParentID { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string PageContent { get; set; }
        public DateTime Timestamp { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        public string[] Tags { get; set; }

        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }
    }
}
