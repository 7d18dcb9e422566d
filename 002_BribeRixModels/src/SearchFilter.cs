namespace BribeRix.Models
{
    /// <summary>
    /// model for search query filters
    /// </summary>
    public class SearchFilter
    {
        /// <summary>
        /// Each nullable member means no filter is applied on that dimension when it is null.
        /// </summary>
        public int? Site { get; set; }
        public string Time { get; set; }
        public int? Author { get; set; }
        public int? App { get; set; }
        /// <summary>
        /// Tags are ints here, while the indexed models store them as strings.
        /// </summary>
        public int[] Tags { get; set; }

    }
}
