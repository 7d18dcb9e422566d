/*
 * Flat model of a company store product for a Nest-backed search index, holding product text,
 * supplier and delivery details, file info, a Breadcrumb path, tags and a CompletionField for
 * suggestions; it has no logic.
 */
using Nest;
using System;

namespace BribeRix.Models
{
    /// <summary>
    /// model for `Company Store` app
    /// </summary>
    public class CompanyStore
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public string ProductNumber { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string OneLineDesc { get; set; }
        public DateTime UpdateOn { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// CategoryID is required here, but SubCategoryID is nullable, so an item with no
        /// subcategory holds null instead of 0.
        /// </summary>
        public int CategoryID { get; set; }
        public int? SubCategoryID { get; set; }
        public string Manufacturer { get; set; }
        public string Brand { get; set; }
        public string Supplier { get; set; }
        public string Warranty { get; set; }
        public string Location { get; set; }
        public string DeliveryInstructions { get; set; }
        public string AdministrationNotes { get; set; }
        public string FileDesc { get; set; }
        public string FileName { get; set; }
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
