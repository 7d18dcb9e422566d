/*
 * Flat model of a buy, sell or trade listing for a Nest-backed search index, with a one-line
 * description, full description, comments, a category id, a Breadcrumb path, tags and a
 * CompletionField; it has no logic.
 */
using Nest;
using System;

namespace BribeRix.Models
{
    /// <summary>
    /// model for `Buy, Sell or Trade` app
    /// </summary>
    public class Marketplace
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public int CategoryID { get; set; }
        public string Title { get; set; }
        public string OneLineDesc { get; set; }
        public string Description { get; set; }
        public DateTime Timestamp { get; set; }
        public string Comments { get; set; }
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
