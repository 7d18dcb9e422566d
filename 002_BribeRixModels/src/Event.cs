/*
 * Flat model of an event calendar entry for a Nest-backed search index, with descriptive text,
 * file fields, a Nest Attachment, nullable category ids, a Breadcrumb path, tags and a
 * CompletionField; it has no logic.
 */
using Nest;
using System;

namespace BribeRix.Models
{
    /// <summary>
    /// Model for Event Calendar app
    /// </summary>
    public class Event
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public string Title { get; set; }
        public string OneLineDesc { get; set; }
        public string Description { get; set; }
        public string DocDesc { get; set; }
        public string FileName { get; set; }
        public string Content { get; set; }
        public string FileUploadPath { get; set; }
        /// <summary>
        /// Uses Nest's Attachment type for extracted file data, held apart from the plain FileName,
        /// Content and FileUploadPath strings.
        /// </summary>
        public Attachment Attachment { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Both category ids are nullable here, so an uncategorized event holds null rather than 0.
        /// </summary>
        public int? CategoryID { get; set; }
        public int? SubCategoryID { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        public string[] Tags { get; set; }

        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }
    }
}
