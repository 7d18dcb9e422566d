namespace BribeRix.Models
{
    /// <summary>
    /// One page of search results with the query, paging and totals
    /// </summary>
    public class SearchResponse
    {
        public string Query { get; set; }
        public string Category { get; set; }
        public bool IsValid { get; set; }
        public int Page { get; set; }
        public int PerPage { get; set; }
        public int PageCount { get; set; }
        public int Total { get; set; }
        public Result[] SearchResults { get; set; }
    }
}
