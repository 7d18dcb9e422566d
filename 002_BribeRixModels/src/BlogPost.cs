/*
 * Flat model of a blog post for a Nest-backed search index, holding ids, text fields, dates, tags,
 * a Breadcrumb path and a CompletionField for suggestions; it has no logic.
 */
using Nest;
using System;

namespace BribeRix.Models
{
    /// <summary>
    /// model for `Blog Post` app
    /// </summary>
    public class BlogPost
    {
        public int BlogID { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public string BlogTitle { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public int Display { get; set; }
        public int Id { get; set; }
        public string Title { get; set; }
        public DateTime Timestamp { get; set; }
        public string PostBody { get; set; }
        /// <summary>
        /// Published and Timestamp are non-nullable DateTime, so an unset one holds
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Published { get; set; }
        public int Pending { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        public string[] Tags { get; set; }

        /// <summary>
        /// The underscore search fields follow the normalized searchable-field naming described in
        /// Site and are plain settable strings here.
        /// </summary>
        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }
    }
}
