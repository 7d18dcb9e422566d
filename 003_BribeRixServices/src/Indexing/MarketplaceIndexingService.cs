/*
 * Keeps an Elasticsearch index of marketplace items in step with the database. The constructor
 * points a client at a single node, maps Marketplace documents to the given index name and creates
 * that index if it is absent. BulkIndexAll reads every item and compares its count and ETag hash
 * with the last task history for AppId. When they differ, or the task forces it, it rebuilds the
 * index from scratch: each item gets a breadcrumb, suggestions, tags and search fields, all items
 * go in one bulk request, and a new history row is written. Single-item index and delete, plus a
 * bulk delete that drops the index, share the same client and index name.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Marketplaces;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Tags;
using BribeRix.Models;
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
    [Intercept(typeof(Interceptors.InvocationLogger))]
    public class MarketplaceIndexingService : BaseIndexingService, IBulkIndexingService, IMarketplaceIndexingService
    {
        /// <summary>
        /// SiteId is stamped onto each document's ParentSiteID. AppId is the document AppId, the
        /// history key and the tag lookup key.
        /// </summary>
        protected int SiteId = 1;
        protected int AppId = 17;

        public MarketplaceIndexingService(IRepository repository, Serilog.ILogger logger, string indexName)
        {
            Repository = repository;
            Logger = logger;
            IndexName = indexName;

            var uri = new Uri("http://localhost:9200");
            // DefaultMappingFor makes calls that name no index, such as IndexDocumentAsync, target
            // IndexName.
            var connectionSettings = new ConnectionSettings(new SingleNodeConnectionPool(uri), JsonNetSerializer.Default).DefaultMappingFor<Marketplace>(m => m.IndexName(IndexName));

            EsClient = new ElasticClient(connectionSettings);

            // Creating the index here lets single-item indexing work before any bulk run has
            // happened.
            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }

        }

        /// <summary>
        /// Returns false both when the list command fails and when it returns no rows.
        /// </summary>
        public bool HasItems()
        {
            var command = new ListMarketplace(this.Repository);

            if (!command.execute())
                return false;

            var results = command.Result();
            return (results.Count() > 0);
        }

        /// <summary>
        /// Returns null when nothing changed since the last recorded run, and throws when the
        /// marketplace list cannot be read.
        /// </summary>
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            // get results from the database
            var command = new ListMarketplace(this.Repository);
            if (!command.execute())
                throw new Exception("BulkIndexAll failed!");

            var items = command.Result();

            int totalErrors = 0;

            // get hash for the data we have retrieved from the database
            string hash = ETag<Marketplace>(items);

            // retrieve the last index for this module
            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(this.Repository, AppId);
            historyCommand.execute();
            var history = historyCommand.Result();

            // compare counts and hash values
            if ((history.ItemCount != items.Count() || history.ETag != hash) || task.Force)
            {
                // delete and recreate the index
                if (IndexExists(IndexName))
                {
                    // An existing index is deleted; creating it below reapplies the mappings and
                    // analyzers from CreateIndex before any documents are queued.
                    EsClient.Indices.Delete(IndexName);
                }
                CreateIndex(IndexName);

                // Operations only accumulate in the descriptor; nothing reaches Elasticsearch
                // until BulkAsync.
                var bulkIndexer = new BulkDescriptor();
                foreach (var item in items)
                {
                    try
                    {
                        // Any exception during enrichment skips the Index call below, so a failing
                        // item is counted in totalErrors and is not queued.
                        item.AppId = AppId;
                        item.ParentSiteID = SiteId;
                        // BuildBreadcrumb and BuildTags each query the repository, so this loop
                        // makes several database calls per item.
                        item.Breadcrumb = BuildBreadcrumb(item);
                        item.Suggest = BuildSuggest(item);
                        item.Tags = BuildTags(item);

                        // These three fields are mapped to the lowercase_stop analyzer in
                        // CreateIndex.
                        item._primarySearch = item.Title;

                        if (!String.IsNullOrWhiteSpace(item.Description))
                            item._secondarySearch = item.Description;

                        var regularFields = new string[] { item.OneLineDesc };
                        // With a single element, Join returns OneLineDesc itself, or an empty
                        // string if it is null.
                        item._regularSearch = string.Join(" ", regularFields);


                        bulkIndexer.Index<Marketplace>(i => i
                            .Document(item)
                            .Id(item.Id)
                            .Index(IndexName)
                        );
                    }
                    catch (Exception ex)
                    {
                        totalErrors++;
                        Logger.Error($"Marketplace bulk index all error for app id: {item.AppId} and item id: {item.Id}: {ex.Message}{ex.StackTrace}");
                    }
                }

                // Counts queued items, not ones Elasticsearch confirmed. For example, 50 items
                // with 2 enrichment failures gives 48. Bulk-level failures are recorded only
                // through the errors text.
                int totalIndexed = items.Count() - totalErrors;

                int operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;
                string errors = "";
                BulkResponse response = null;
                // With no queued operations, no request is sent, and the method returns null after
                // still writing history.
                if (operationsCount > 0)
                {
                    response = await EsClient.BulkAsync(bulkIndexer);
                    errors = response.IsValid ? "" : response.DebugInformation;
                }

                // log to history
                var addHistory = new AddBulkIndexTaskHistory(this.Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
                addHistory.execute();

                return response;
            }
            else
            {
                // no data change since last index
                return null;
            }
        }

        /// <summary>
        /// Removes only documents whose ids are currently in the database, then drops the whole
        /// index. The index is not recreated here; BulkIndexAll or a new instance will create it
        /// again.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAll()
        {
            // get results from the database
            var command = new ListMarketplace(this.Repository);
            if (!command.execute())
                throw new Exception("BulkDeleteAll failed!");

            var items = command.Result();

            var bulkIndexer = new BulkDescriptor();
            foreach (var item in items)
            {
                bulkIndexer.Delete<Marketplace>(i => i
                       .Document(item)
                       .Id(item.Id)
                       .Index(IndexName));
            }

            BulkResponse response = await EsClient.BulkAsync(bulkIndexer);
            // delete index if bulk delete was successful or there was nothing to delete
            if (response.IsValid || !items.Any())
            {
                EsClient.Indices.Delete(IndexName);
            }
            
            return response;

        }

        /// <summary>
        /// Runs the same enrichment as the bulk path. If enrichment throws, the error is logged and
        /// the document is still sent with whatever fields were set before the failure.
        /// </summary>
        public async Task<IndexResponse> IndexMarketplace(Marketplace item)
        {
            try
            {
                item.AppId = AppId;
                item.ParentSiteID = SiteId;
                item.Breadcrumb = BuildBreadcrumb(item);
                item.Suggest = BuildSuggest(item);
                item.Tags = BuildTags(item);

                item._primarySearch = item.Title;

                if (!String.IsNullOrWhiteSpace(item.Description))
                    item._secondarySearch = item.Description;

                var regularFields = new string[] { item.OneLineDesc };
                item._regularSearch = string.Join(" ", regularFields);

            }
            catch (Exception ex)
            {
                Logger.Error($"Marketplace individual indexing error for app id: {item.AppId} and item id: {item.Id}: {ex.Message}{ex.StackTrace}");
            }

            // Goes to IndexName through the default mapping, with the document id taken from the
            // Id property.
            return await EsClient.IndexDocumentAsync(item);
        }

        /// <summary>
        /// Checks existence first and returns null when the document is absent, so callers get a
        /// DeleteResponse only when a delete was actually attempted.
        /// </summary>
        public async Task<DeleteResponse> DeleteMarketplace(Marketplace Item)
        {
            var response = await EsClient.DocumentExistsAsync<Marketplace>(DocumentPath<Marketplace>.Id(Item.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync<Marketplace>(DocumentPath<Marketplace>.Id(Item.Id).Index(IndexName));
            }

            return null;
        }

        /// <summary>
        /// Builds one shard with no replicas. BM25 with b = 0 turns off length normalisation, so a
        /// term scores the same in a short or long field; k1 stays at 1.2. lowercase_stop is a
        /// standard analyzer with the English stop list.
        /// </summary>
        protected bool CreateIndex(string name)
        {
            // create index with mappings and settings
            var indexSettings = new IndexSettings
            {
                NumberOfReplicas = 0,
                NumberOfShards = 1
            };

            var indexConfig = new IndexState
            {
                Settings = indexSettings
            };

            EsClient.Indices.Create(name, c => c
              .InitializeUsing(indexConfig)
              .Settings(s => s.NumberOfReplicas(indexSettings.NumberOfReplicas).NumberOfShards(indexSettings.NumberOfShards).Similarity(sd => sd
                  .BM25("default", bm => bm
                          .B(0)
                          .K1(1.2)
              )).Analysis(a => a
                .Analyzers(ad => ad
                    .Standard("lowercase_stop", st => st
                        .StopWords("_english_")
              ))))
              .Mappings(m => m.Map<Marketplace>(mp => mp.AutoMap()
                    .Properties(ps => ps
                        .Completion(cn => cn
                            .Name(p => p.Suggest)
                        ).Text(t => t
                            .Name(n => n._primarySearch).Analyzer("lowercase_stop")
                        ).Text(t => t
                            .Name(n => n._secondarySearch).Analyzer("lowercase_stop")
                        ).Text(t => t
                            .Name(n => n._regularSearch).Analyzer("lowercase_stop")
                
            ))))
              .Aliases(a => a.Alias("marketplace"))
            );

            // Returns whether the index exists afterwards, not the create response.
            return IndexExists(name);
        }

        /// <summary>
        /// Produces title/link pairs in order: parent site, application, then category when one is
        /// set.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(Marketplace Item)
        {
            var breadcrumb = new Breadcrumb()
            {
                Path = new List<KeyValuePair<string, string>>()
            };

            // get current application
            var getApp = new FindApplication(this.Repository, AppId);
            getApp.execute();
            var application = getApp.Result();

            // get parent site
            var getSite = new FindSite(this.Repository, application.ParentSiteID);
            getSite.execute();
            var siteResult = getSite.Result();

            breadcrumb.Path.Add(new KeyValuePair<string, string>(siteResult.Title, $"/Site/view.cfm?siteID={siteResult.Id}"));

            // Doubled braces leave a literal {0} in the interpolated string, which string.Format
            // then fills. A Link of "L" becomes "L?appID={0}", then "L?appID=" followed by the
            // application's Id.
            string viewLink = $"{application.Link}?appID={{0}}";
            breadcrumb.Path.Add(new KeyValuePair<string, string>(application.Title, string.Format(viewLink, application.Id)));

            // CategoryID 0 means no category, so the path stops at two entries. For CategoryID 5
            // the third link ends in appID=17&CategoryID=5.
            if (Item.CategoryID != 0)
            {
                // get category
                var getCategory = new FindMarketplaceCategory(this.Repository, Item.CategoryID);
                getCategory.execute();
                var category = getCategory.Result();
                breadcrumb.Path.Add(new KeyValuePair<string, string>(category.Name, $"/Marketplace/view_items.cfm?appID={AppId}&CategoryID={Item.CategoryID}"));
            }

            return breadcrumb;
        }

        /// <summary>
        /// The title is always an input; the description is added only when non-blank. For example,
        /// Title "A" with Description " " gives ["A"].
        /// </summary>
        protected CompletionField BuildSuggest(Marketplace app)
        {
            var inputs = new List<string>() { app.Title };

            if (!String.IsNullOrWhiteSpace(app.Description))
                inputs.Add(app.Description);

            return new CompletionField()
            {
                Input = inputs.ToArray()
            };
        }

        /// <summary>
        /// Returns tag ids as strings, not tag names, and returns an empty array when the item has
        /// no tags.
        /// </summary>
        protected string[] BuildTags(Marketplace app)
        {
            var tags = new List<string>();


            // get tags
            var getTags = new ListTags(this.Repository, AppId, app.Id);
            getTags.execute();
            var tagsResult = getTags.Result();

            foreach (var tag in tagsResult)
            {
                tags.Add(tag.TagID.ToString());
            }

            return tags.ToArray();
        }

    }
}
