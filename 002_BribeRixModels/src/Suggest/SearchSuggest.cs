namespace BribeRix.Models.Suggest
{
    /// <summary>
    /// One suggested text with its score
    /// </summary>
    public class SearchSuggest
    {
        public string Text { get; set; }
        public double Score { get; set; }
    }
}
