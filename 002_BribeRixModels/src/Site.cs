using Nest;
using System;

namespace BribeRix.Models
{
    /// <summary>
    /// Site model, corresponding to site properties in legacy application modules
    /// </summary>
    public class Site
    {
        public int Id { get; set; }
        public bool HomeSite { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Site carries no Breadcrumb or Tags and has no _regularSearch slot.
        /// </summary>
        public CompletionField Suggest { get; set; }

        //These are maintained as a nomenclature of normalized properties (_primarySearch, _secondarySearch, etc.) in order to hide internal elasticsearch response mapping.
        //From a client's perspective, they are interacting with a hypothetical 'table' that just has certain fields that are `searchable`, i.e. 'the primary field for searching is the Title property', 'and Description is also searchable, but at a lower priority'
        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
    }
}
