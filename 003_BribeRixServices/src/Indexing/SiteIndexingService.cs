/*
 * Keeps an Elasticsearch index of sites in step with the sites held in the repository. The
 * constructor binds the client to one index name and creates that index, with its analyzer and
 * mappings, if it is missing. BulkIndexAll lists every site, drops and rebuilds the index, and
 * sends a single bulk request. IndexSite and DeleteSite change one document at a time.
 * BuildSuggest and the search-field copies fill the derived fields that CreateIndex maps, so a
 * document sent before the index exists would not get those mappings.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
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
    /// <summary>
    /// Calls made through the Autofac proxy are routed through InvocationLogger before they reach
    /// these methods.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class SiteIndexingService : BaseIndexingService, IBulkIndexingService, ISiteIndexingService
    {
        public SiteIndexingService(IRepository repository, ILogger logger, string indexName)
        {
            Repository = repository;
            Logger = logger;
            IndexName = indexName;

            var uri = new Uri("http://localhost:9200");
            // The default mapping for Site lets IndexDocumentAsync in IndexSite find this index
            // without being given an index name.
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(uri), JsonNetSerializer.Default)
                .DefaultMappingFor<Site>(m => m
                    .IndexName(IndexName)
                );
            EsClient = new ElasticClient(settings);

            // The index is created here so that single-document calls work on a fresh cluster
            // before any bulk run.
            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }
        }

        /// <inheritdoc />
        public bool HasItems()
        {
            // Loads the full site list just to count it; a failed query gives false, the same
            // answer as an empty list.
            var command = new ListSite(Repository);
            if (!command.execute())
            {
                return false;
            }

            var sites = command.Result();
            var count = sites.Count();

            return count > 0;
        }

        /// <inheritdoc />
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListSite(Repository);
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }

            // Dropping and recreating the index removes documents for sites that no longer exist
            // and reapplies the mappings from CreateIndex.
            if (IndexExists(IndexName))
            {
                EsClient.Indices.Delete(IndexName);
            }
            CreateIndex(IndexName);

            var sites = command.Result();
            var bulkIndexer = new BulkDescriptor();
            foreach (var site in sites)
            {
                // The try is inside the loop, so a site that throws while its fields are built is
                // logged and left out while the others still go in the batch.
                try
                {
                    site.Suggest = BuildSuggest(site);
                    // The title always goes into the primary search field; the secondary field is
                    // set only when the description has text other than white space.
                    site._primarySearch = site.Title;

                    if (!string.IsNullOrWhiteSpace(site.Description))
                    {
                        site._secondarySearch = site.Description;
                    }

                    bulkIndexer.Index<Site>(i => i
                        .Document(site)
                        .Id(site.Id)
                        .Index(IndexName)
                    );
                }
                catch (Exception e)
                {
                    Logger.Error($"Site bulk index all error for id: {site.Id}: {e.Message}{e.StackTrace}");
                }
            }

            // Returns null rather than a response when no site made it into the batch, for example
            // when the list is empty.
            var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count();
            if (operationsCount > 0)
            {
                return await EsClient.BulkAsync(bulkIndexer);
            }

            return null;
        }

        /// <inheritdoc />
        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListSite(Repository);
            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }

            var sites = command.Result();

            var bulkIndexer = new BulkDescriptor();
            foreach (var site in sites)
            {
                // Each site becomes a delete operation keyed by its id in this index; the index
                // itself is kept.
                bulkIndexer.Delete<Site>(i => i
                    .Document(site)
                    .Id(site.Id)
                    .Index(IndexName)
                );
            }

            return await EsClient.BulkAsync(bulkIndexer);
        }

        /// <inheritdoc />
        public async Task<IndexResponse> IndexSite(Site site)
        {
            // Field building is guarded, but the document is sent in the next step even if
            // building failed, carrying whatever fields were set before the exception.
            try
            {
                site.Suggest = BuildSuggest(site);
                site._primarySearch = site.Title;

                if (!string.IsNullOrWhiteSpace(site.Description))
                {
                    site._secondarySearch = site.Description;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Site individual indexing error for id: {site.Id}: {e.Message}{e.StackTrace}");
            }

            return await EsClient.IndexDocumentAsync(site);
        }

        /// <inheritdoc />
        public async Task<DeleteResponse> DeleteSite(Site site)
        {
            // The existence check turns a delete of a missing document into a null result instead
            // of a not-found response.
            var exists = await EsClient.DocumentExistsAsync(DocumentPath<Site>.Id(site.Id).Index(IndexName));
            if (exists.Exists)
            {
                return await EsClient.DeleteAsync(DocumentPath<Site>.Id(site.Id).Index(IndexName));
            }

            return null;
        }

        /// <inheritdoc />
        protected bool CreateIndex(string name)
        {
            // One shard and no replicas; the same values go into both the initial state and the
            // settings block.
            var indexSettings = new IndexSettings
            {
                NumberOfReplicas = 0,
                NumberOfShards = 1
            };
            var indexConfig = new IndexState()
            {
                Settings = indexSettings
            };
            EsClient.Indices.Create(name, c => c
                .InitializeUsing(indexConfig)
                .Settings(s => s
                    .NumberOfReplicas(indexSettings.NumberOfReplicas)
                    .NumberOfShards(indexSettings.NumberOfShards)
                    .Similarity(sd => sd
                        .BM25("default", bm => bm
                            .B(0)
                            .K1(1.2)
                        )
                    )
                    .Analysis(a => a
                        .Analyzers(ad => ad
                            .Standard("lowercase_stop", st => st
                                .StopWords("_english_")
                            )
                        )
                    )
                )
                .Mappings(m => m
                    .Map<Site>(mp => mp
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
                        )
                    )
                )
            );

            // Reports success by checking again whether the index exists, not by reading the
            // create response.
            return IndexExists(name);
        }

        /// <summary>
        /// Build the suggest field for the Elasticsearch 'suggest' field type. This is a separate field that is used only for autocomplete
        /// or suggest search features.
        /// </summary>
        /// <param name="app">Site to build the suggest field for</param>
        protected CompletionField BuildSuggest(Site app)
        {
            // Example: Title "Help" with Description "  " gives inputs ["Help"]; a description
            // with text adds it as a second input.
            var inputs = new List<string>
            {
                app.Title
            };

            if (!string.IsNullOrWhiteSpace(app.Description))
            {
                inputs.Add(app.Description);
            }

            return new CompletionField
            {
                Input = inputs.ToArray()
            };
        }
    }
}
