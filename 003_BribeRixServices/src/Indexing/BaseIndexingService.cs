/*
 * Base for indexing services. It holds the repository, logger, Elasticsearch client and index name
 * that subclasses set, plus helpers that test whether an index exists and fingerprint a
 * collection.
 */
using BribeRix.Database;
using Nest;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace BribeRix.Services.Indexing
{
    public class BaseIndexingService
	{
        protected IRepository Repository;
		protected ILogger Logger;
		protected ElasticClient EsClient;
		protected string IndexName;        

        protected bool IndexExists(string name)
        {
            var response = EsClient.Indices.Exists(name);
            return response.Exists;
        }

        /// <summary>
        /// Serializes items to camel-case JSON with UTC dates, so equal data gives the same text.
        /// It then hashes the ASCII bytes with MD5 and returns the 16-byte digest as a 24-character
        /// Base64 string.
        /// </summary>
        protected string ETag<T>(IEnumerable<T> items)
        {
            var jsonSettings = new JsonSerializerSettings();
            jsonSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
            jsonSettings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();

            string jsonString = JsonConvert.SerializeObject(items, jsonSettings);
            var strBytes = Encoding.ASCII.GetBytes(jsonString);
            var byteHash = MD5.Create().ComputeHash(strBytes);

            return Convert.ToBase64String(byteHash, 0, byteHash.Length);
        }
    }
}
