/*
 * Keeps an Elasticsearch index of applications in step with the repository. The constructor
 * connects to a single local node and creates the index when it is missing. BulkIndexAll drops the
 * index and rebuilds it from the full application list, while IndexApplication and
 * DeleteApplication change single documents. Before a document is written, it gets a breadcrumb,
 * completion-suggest inputs and the search fields that the mapping runs through the stop-word
 * analyzer. The repository, logger, client and index name live in base-class fields, which the
 * constructor fills before any other call.
 */
using Autofac.Extras.DynamicProxy;

using BribeRix.Database;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.Sites;
using BribeRix.Models;
using BribeRix.Services.Interceptors;

using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using Serilog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace BribeRix.Services.Indexing
{
    [Intercept(typeof(InvocationLogger))]
	public class ApplicationIndexingService : BaseIndexingService, IBulkIndexingService, IApplicationIndexingService
	{
        /// <summary>
        /// The fields are assigned before the client is built because the default mapping reads
        /// IndexName. EsClient must exist before IndexExists runs, since the base class queries
        /// through it. The default mapping sends Application documents to IndexName, which is how
        /// IndexApplication reaches the right index without naming it.
        /// </summary>
        public ApplicationIndexingService(IRepository repository, ILogger logger, string indexName)
		{
            Repository = repository;
            Logger = logger;
            IndexName = indexName;
            
            var uri = new Uri("http://localhost:9200");
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(uri), JsonNetSerializer.Default).DefaultMappingFor<Application>(m => m.IndexName(IndexName));

            EsClient = new ElasticClient(settings);

            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }
		}

        /// <summary>
        /// Returns false both when the repository lists no applications and when the list command
        /// fails, so callers cannot tell the two cases apart.
        /// </summary>
        public bool HasItems()
        {            
            var command = new ListApplications(Repository);

            if (!command.execute())
                return false;

            var sites = command.Result();
            return sites.Count() > 0;
        }

        /// <summary>
        /// Rebuilds from scratch: the old index is deleted and recreated with the current mapping
        /// before any documents are queued, so for a while the index is empty. An application whose
        /// enrichment throws is logged and left out, while the rest still go in one bulk request.
        /// Returns null when nothing was queued, for example when the repository has no
        /// applications.
        /// </summary>
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListApplications(Repository);

            // Throwing here, before the delete, leaves the existing index as it was when the
            // repository can't be read.
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }

            if (IndexExists(IndexName))
            {
                EsClient.Indices.Delete(IndexName);
            }
            CreateIndex(IndexName);

            var apps = command.Result();
            var bulkIndexer = new BulkDescriptor();

            foreach (var app in apps)
            {
                try
                {
                    app.Breadcrumb = BuildBreadcrumb(app);
                    app.Suggest = BuildSuggest(app);
                    app._primarySearch = app.Title;

                    if (!string.IsNullOrWhiteSpace(app.Description))
                    {
                        app._secondarySearch = app.Description;
                    }

                    bulkIndexer.Index<Application>(i => i.Document(app).Id(app.Id).Index(IndexName));
                }
                catch (Exception ex)
                {
                    Logger.Error("Application bulk indexing error for id: " + app.Id + ": " + ex.Message + ex.StackTrace);
                }
            }

            if (((IBulkRequest)bulkIndexer).Operations.Count > 0)
            {
                return await EsClient.BulkAsync(bulkIndexer);
            }

            return null;
        }

        /// <summary>
        /// Queues a delete only for applications currently in the repository; the index itself
        /// stays. Returns null when that list is empty.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListApplications(Repository);

            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }

            var apps = command.Result();
            var bulkIndexer = new BulkDescriptor();

            foreach (var app in apps)
                bulkIndexer.Delete<Application>(i => i.Document(app).Id(app.Id).Index(IndexName));

            return ((IBulkRequest)bulkIndexer).Operations.Count > 0 ? await EsClient.BulkAsync(bulkIndexer) : null;
        }

        /// <summary>
        /// Unlike the bulk path, an enrichment failure is only logged, and the document is still
        /// indexed with whatever fields were set.
        /// </summary>
        public async Task<IndexResponse> IndexApplication(Application app)
        {
            try
            {
                app.Breadcrumb = BuildBreadcrumb(app);
                app.Suggest = BuildSuggest(app);
                app._primarySearch = app.Title;

                if (!string.IsNullOrWhiteSpace(app.Description))
                {
                    app._secondarySearch = app.Description;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Application individual indexing error for id: " + app.Id + ": " + ex.Message + ex.StackTrace);
            }

            return await EsClient.IndexDocumentAsync<Application>(app);
        }

        public async Task<DeleteResponse> DeleteApplication(Application app)
        {
            // Checking existence first makes a missing document return null instead of a not-found
            // delete response.
            var existsResponse = await EsClient.DocumentExistsAsync<Application>(DocumentPath<Application>.Id(app.Id).Index(IndexName));

            if (existsResponse.Exists)
            {
                return await EsClient.DeleteAsync<Application>(DocumentPath<Application>.Id(app.Id).Index(IndexName));
            }

            return null;
        }

        /// <summary>
        /// Builds a one-shard, zero-replica index whose default BM25 similarity uses B 0, which
        /// turns off field-length normalization, and K1 1.2 for term-frequency saturation. The
        /// lowercase_stop analyzer is the standard analyzer with English stop words and is applied
        /// to the three search fields. Suggest becomes a completion field, and the remaining
        /// properties are auto-mapped. Returns whether the index exists afterwards, not the create
        /// response.
        /// </summary>
        protected bool CreateIndex(string name)
        {
            var indexSettings = new IndexSettings();
            indexSettings.NumberOfReplicas = 0;
            indexSettings.NumberOfShards = 1;

            //BM25 - Okapi Best Matching Algorithm
            var indexConfig = new IndexState
            {
                Settings = indexSettings,
            };

            EsClient.Indices.Create(name, c =>
                c.InitializeUsing(indexConfig)
                    .Settings(s => s
                        .NumberOfReplicas(indexSettings.NumberOfReplicas)
                        .NumberOfShards(indexSettings.NumberOfShards)
                        .Similarity(sd => sd
                            .BM25("default", bm => bm
                                .B(0.0)
                                .K1(1.2)))
                        .Analysis(a => a
                            .Analyzers(an => an
                                .Standard("lowercase_stop", st => st
                                    .StopWords("_english_"))
                                ))
                    )
                    .Mappings(m => m
                        .Map<Application>(mp => mp
                                .AutoMap()
                                .Properties(ps => ps
                                    .Completion(cn => cn
                                        .Name(p => p.Suggest)
                                    )
                                    .Text(t => t
                                        .Name(n => n._primarySearch)
                                        .Analyzer("lowercase_stop")
                                    )
                                    .Text(t => t
                                        .Name(n => n._secondarySearch)
                                        .Analyzer("lowercase_stop")
                                        )
                                    .Text(t => t
                                        .Name(n => n._regularSearch)
                                        .Analyzer("lowercase_stop")
                                        )
                                )
                        ) // end Map<Application>
                    ) // end Mappings
                    .Aliases(a => a.Alias("application"))
            );

            return IndexExists(name);
        }

        /// <summary>
        /// Produces a two-entry path, site first and then application. For site Id 7 and an app
        /// with Link "/app.cfm" and Id 42, the entries point to "/Site/view.cfm?siteID=7" and
        /// "/app.cfm?appID=42".
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(Application app)
        {
            var crumb = new Breadcrumb();
            crumb.Path = new List<KeyValuePair<string, string>>();

            // because we lose parent query in cfc we have to add a breadcrumb somehow
            var command = new FindSite(Repository, app.ParentSiteID);
            command.execute();

            var site = command.Result();
            crumb.Path.Add(new KeyValuePair<string, string>(site.Title, string.Format("/Site/view.cfm?siteID={0}", site.Id)));

            var genericLink = app.Link + "?appID={0}";
            crumb.Path.Add(new KeyValuePair<string, string>(app.Title, string.Format(genericLink, app.Id)));

            return crumb;
        }

        /// <summary>
        /// The completion inputs are the title, plus the description only when it has
        /// non-whitespace text, so there are one or two suggestion entries.
        /// </summary>
        protected CompletionField BuildSuggest(Application app)
        {
            var inputs = new List<string>() { app.Title };

            if (!string.IsNullOrWhiteSpace(app.Description))
            {
                inputs.Add(app.Description);
            }

            return new CompletionField() { Input = inputs.ToArray() };
        }
    }
}
