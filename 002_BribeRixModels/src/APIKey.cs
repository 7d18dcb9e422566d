/*
 * Record pairing a client name with a Guid credential and a reserved flag.
 */
using System;

namespace BribeRix.Models
{
    public class APIKey
    {
        public int ID { get; set; }
        public string ClientName { get; set; }
        public Guid Credential { get; set; }
        public bool Reserved { get; set; }
    }
}
