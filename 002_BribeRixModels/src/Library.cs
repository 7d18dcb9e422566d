/*
 * Flat model of a library catalogue item for a Nest-backed search index, with author name parts,
 * catalogue, reference and library numbers, a Breadcrumb path, tags and a CompletionField; its
 * only logic is the computed LibraryAuthor.
 */
using Nest;
using System;

namespace BribeRix.Models
{
    /// <summary>
    /// model for `Library` app
    /// </summary>
    public class Library
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public int CategoryID { get; set; }
        public string Title { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public DateTime Timestamp { get; set; }
        public string Auth_FirstName { get; set; }
        public string Auth_LastName { get; set; }
        /// <summary>
        /// Recomputed on every read and has no setter: "Ann" and "Roe" give "Ann Roe", and two null
        /// parts give a lone space.
        /// </summary>
        public string LibraryAuthor => Auth_FirstName + " " + Auth_LastName;
        public string Catalogue_Num { get; set; }
        public string Post { get; set; }
        public string Reference_Num { get; set; }
        public string Library_Num { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        public string[] Tags { get; set; }

        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }
    }
}
