// Plain stand-in for the Elasticsearch cluster (not a search engine): serves http://localhost:9200/ until stopped.
using System;
using System.Threading;

namespace ElasticStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new ElasticServer(args.Length > 0 ? args[0] : ElasticServer.DefaultPrefix))
            {
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                server.Start();
                Console.WriteLine($"Search cluster stand-in listening on {server.Prefix} (Ctrl+C stops it)");
                stop.Wait();
            }
        }
    }
}
