using System.Collections.Generic;

namespace BribeRix.Models.Suggest
{
    /// <summary>
    /// model for describing the result of a search suggestions request
    /// </summary>
    public class SearchSuggestResponse
    {
        /// <summary>
        /// One entry per part of the request that suggestions were made for.
        /// </summary>
        public IEnumerable<SearchSuggestDetail> Suggestions { get; set; }
    }
    public class SearchSuggestDetail
    {
        public string Text { get; set; }
        /// <summary>
        /// Offset and Length locate the suggested span within the input text.
        /// </summary>
        public int Offset { get; set; }
        public int Length { get; set; }
        public IEnumerable<SearchSuggest> Options { get; set; }
    }
}
