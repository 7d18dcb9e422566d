/*
 * Record of one bulk indexing run, with its id, type string, start and end times and a force flag.
 */
using System;

namespace BribeRix.Models
{
    public class BulkIndexTask
    {
        public int ID { get; set; }
        public string Type { get; set; }
        public DateTime TaskStart { get; set; }
        public DateTime TaskEnd { get; set; }
        public bool Force { get; set; }
    }
}
