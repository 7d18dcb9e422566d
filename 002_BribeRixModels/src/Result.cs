using System;
using System.Collections.Generic;

namespace BribeRix.Models
{
    /// <summary>
    /// Model returned by the application's search endpoints (/api/search)
    /// </summary>
    public class Result
    {
        public int Id { get; set; } //really should be DocumentId for consistency
        public string Category { get; set; }
        public double Score { get; set; }
        /// <summary>
        /// LastModified is a string, separate from the DateTime LastModifiedDate; both are set
        /// independently.
        /// </summary>
        public string LastModified { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public string Link { get; set; }
        public string LinkTarget { get; set; }
        /// <summary>
        /// An array of key and text pairs, unlike the List used in Breadcrumb.Path.
        /// </summary>
        public KeyValuePair<string, string>[] Breadcrumb { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }

        // optional
        public int? TableID { get; set; }
        /// <summary>
        /// Like TableID, this is optional and may be null.
        /// </summary>
        public int? CategoryID { get; set; }
    }
}
