/*
 * Per-asset result row for a bulk index task, linked by BulkIndexTaskID, with item and error
 * counts, an ETag and error text.
 */
namespace BribeRix.Models
{
    public class BulkIndexTaskHistory
    {
        public int BulkIndexTaskID { get; set; }
        public int AssetID { get; set; }
        public int ItemCount { get; set; }
        public string ETag { get; set; }
        public string Errors { get; set; }
        public int ErrorCount { get; set; }
    }
}
