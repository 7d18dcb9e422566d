/*
 * Flat model of a form entry for a Nest-backed search index, with text, keywords, a link, file
 * fields and a Nest Attachment, plus a Breadcrumb path, tags and a CompletionField; it has no
 * logic.
 */
using System;
using Nest;

namespace BribeRix.Models
{
    /// <summary>
    /// model for `Forms` app
    /// </summary>
    public class Form
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public string Title { get; set; }
        public string OneLineDesc { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public string Content { get; set; }
        public string FileUploadPath { get; set; }
        public Attachment Attachment { get; set; }
        public string Keywords { get; set; }
        public string Link { get; set; }
        /// <summary>
        /// FormTypeID is non-nullable and defaults to 0, while CategoryID below is nullable, so a
        /// missing category is null.
        /// </summary>
        public int FormTypeID { get; set; }
        public int? CategoryID { get; set; }
        public DateTime Timestamp { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        public string[] Tags { get; set; }

        /// <summary>
        /// The underscore fields use the normalized searchable-field naming described in Site.
        /// </summary>
        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }
    }
}
