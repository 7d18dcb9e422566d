using ElasticStandIn;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Linq;
using System.Text;

namespace BribeRix.Tests
{
    /// <summary>
    /// The search cluster stand-in, started for a test on localhost:9200, and what it holds.
    /// </summary>
    public class Cluster : IDisposable
    {
        private readonly ElasticServer server = new ElasticServer();
        private readonly HttpClient client = new HttpClient { BaseAddress = new Uri(ElasticServer.DefaultPrefix) };

        public Cluster()
        {
            server.Start();
        }

        /// <summary>
        /// The ids of the documents an index (or alias or pattern) holds, or null when there is no such index.
        /// </summary>
        public string[] Ids(string index)
        {
            var response = client.PostAsync(index + "/_search", new StringContent("{\"size\":1000}", Encoding.UTF8, "application/json")).Result;
            if (!response.IsSuccessStatusCode)
                return null;
            var hits = (JArray)JObject.Parse(response.Content.ReadAsStringAsync().Result)["hits"]["hits"];
            return hits.Select(h => (string)h["_id"]).OrderBy(id => id).ToArray();
        }

        public JObject Source(string index, string id)
        {
            var response = client.GetAsync($"{index}/_doc/{id}").Result;
            return response.IsSuccessStatusCode ? (JObject)JObject.Parse(response.Content.ReadAsStringAsync().Result)["_source"] : null;
        }

        public void Dispose()
        {
            client.Dispose();
            server.Dispose();
        }
    }
}
