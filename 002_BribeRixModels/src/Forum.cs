/*
 * Flat model of a forum entry for a Nest-backed search index, with description text, file fields
 * and a Nest Attachment, plus a Breadcrumb path, tags and a CompletionField; it has no logic.
 */
using Nest;
using System;

namespace BribeRix.Models
{
    /// <summary>
    /// Forums app model
    /// </summary>
    public class Forum
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string DocDesc { get; set; }
        public string FileName { get; set; }
        public string Content { get; set; }
        public string FileUploadPath { get; set; }
        public Attachment Attachment { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Non-nullable, so an unset category reads as 0, unlike the nullable CategoryID on Event.
        /// </summary>
        public int CategoryID { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        public string[] Tags { get; set; }

        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }
    }
}
