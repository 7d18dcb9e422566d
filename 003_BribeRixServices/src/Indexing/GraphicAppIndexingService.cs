/*
 * Keeps an Elasticsearch index of one application's GraphicApp records in step with the database,
 * for the site and app IDs given to the constructor. Each record is enriched before indexing with
 * a breadcrumb, completion inputs, tag IDs and combined search text. A full reindex first compares
 * the record count and an ETag hash with the last stored history entry, and skips the work unless
 * they differ or the task is forced. Otherwise it drops and recreates the index, sends one bulk
 * request and writes a new history entry. The constructor sets IndexName, SiteId, AppId and the
 * client, and every method relies on them.
 */
using BribeRix.Database;
using BribeRix.Models;
using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BribeRix.Services.Interceptors;
using Autofac.Extras.DynamicProxy;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// When the service is resolved through Autofac with interception enabled, calls to it pass
    /// through InvocationLogger.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class GraphicAppIndexingService : BaseIndexingService, IBulkIndexingService, IGraphicAppIndexingService
    {

        /// <summary>
        /// Stamped onto each document as ParentSiteID; the breadcrumb instead uses the application
        /// record's own ParentSiteID.
        /// </summary>
        protected int SiteId;

        /// <summary>
        /// Selects which records, tags and history entries are read, and is stamped onto each
        /// document.
        /// </summary>
        protected int AppId;

        public GraphicAppIndexingService(IRepository repository, ILogger logger, string indexName, int siteId, int appId)
        {
            Repository = repository;
            Logger = logger;
            IndexName = indexName;
            AppId = appId;
            SiteId = siteId;
            
            var uri = new Uri("http://localhost:9200");
            // DefaultMappingFor sends GraphicApp documents to IndexName when a request names no
            // index, which IndexDocumentAsync in IndexGraphicApp depends on.
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(uri), JsonNetSerializer.Default).DefaultMappingFor<GraphicApp>(m => m.IndexName(IndexName));
            EsClient = new ElasticClient(settings);

            // Creating the index here lets single-document indexing work before any full reindex
            // has run.
            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }

        }

        /// <summary>
        /// Returns false both when the list command fails and when it succeeds with no records.
        /// </summary>
        public bool HasItems()
        {
            var command = new Database.Command.GraphicApps.ListGraphicApp(Repository, AppId);
            if (!command.execute())
            {
                return false;
            }

            var apps = command.Result();
            return apps.Count() > 0;
        }

        /// <summary>
        /// Bulk index full reindex
        /// </summary>
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new Database.Command.GraphicApps.ListGraphicApp(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }

            var apps = command.Result();
            // The hash is stored with the history entry so that the next run can tell whether the
            // data has changed.
            string hash = ETag(apps);
            int totalErrors = 0;
            var historyCommand = new Database.Command.BulkIndexTaskHistories.FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);
            historyCommand.execute();
            var history = historyCommand.Result();
            // Both the count and the hash must match; for example, 40 stored items with hash H and
            // 40 current items with hash H return null without touching the index, unless
            // task.Force is set.
            if(history.ItemCount == apps.Count() && history.ETag == hash && !task.Force)
            {
                return null;
            }

            // A fresh index with the CreateIndex mapping means records removed from the database
            // do not survive a full reindex.
            if (IndexExists(IndexName))
            {
                EsClient.Indices.Delete(IndexName);
            }
            CreateIndex(IndexName);

            var bulkIndexer = new BulkDescriptor();
            foreach (var app in apps)
            {
                try
                {
                    // This enrichment repeats IndexGraphicApp, so the two must be changed together
                    // to keep documents consistent.
                    app.AppId = AppId;
                    app.ParentSiteID = SiteId;
                    app.Breadcrumb = BuildBreadcrumb(app);
                    app.Suggest = BuildSuggest(app);
                    app.Tags = BuildTags(app);
                    app._primarySearch = app.Title;
                    // For a blank description, _secondarySearch keeps whatever value the record
                    // already held.
                    if (!string.IsNullOrWhiteSpace(app.Description))
                    {
                        app._secondarySearch = app.Description;
                    }
                    var regularFields = new string[]
                    {
                        app.Caption,
                        app.Author,
                        app.CopyrightNotice,
                        app.Instructions
                    };
                    // String.Join treats null as empty; Caption "A", a null Author, and then "B"
                    // and "C" give "A  B C".
                    app._regularSearch = String.Join(" ", regularFields);
                    bulkIndexer.Index<GraphicApp>(i =>
                    {
                        // The document ID is the database record ID, and DeleteGraphicApp looks
                        // documents up by that ID.
                        return
                          (BulkIndexDescriptor<GraphicApp>)i.Document(app).Id(app.Id).Index(IndexName);
                    });
                }
                catch (Exception ex)
                {
                    // A record whose enrichment throws is counted and logged but not queued; the
                    // remaining records still go.
                    totalErrors++;
                    Logger.Error("GraphicApp bulk index all error for app id: " + app.AppId + " and item id: " + app.Id + ": " + ex.Message + ex.StackTrace);
                }
            }
            // Counts records queued, not records Elasticsearch accepted; server-side failures show
            // up only in errors.
            var totalIndexed = apps.Count() - totalErrors;

            var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;
            string errors = "";
            BulkResponse response = null;
            // With nothing queued, no request is sent and null is returned, but a history entry is
            // still written.
            if (operationsCount > 0)
            {
                response = await EsClient.BulkAsync(bulkIndexer);
                errors = response.IsValid ? "" : response.DebugInformation;
            }
            // Uses the hash computed before indexing; this entry is what the skip check reads on
            // the next run.
            var addHistory = new Database.Command.BulkIndexTaskHistories.AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
            addHistory.execute();

            return response;
        }

        /// <summary>
        /// Bulk delete full index
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new Database.Command.GraphicApps.ListGraphicApp(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }

            var photos = command.Result();
            var bulkIndexer = new BulkDescriptor();
            // Each listed record is queued as a delete by its ID, and the whole index is then
            // dropped.
            foreach (var photo in photos)
            {
                bulkIndexer.Delete<GraphicApp>(i =>
                {
                    return
                        (BulkDeleteDescriptor<GraphicApp>)i.Document(photo).Id(photo.Id).Index(IndexName);
                });
            }
            var response = await EsClient.BulkAsync(bulkIndexer);
            // The index-deletion response is discarded; only the bulk delete response is returned,
            // and the index is not recreated here.
            var deleteIndex = await DeleteIndex(IndexName);
            return response;
        }

        /// <summary>
        /// Individual graphic app indexing
        /// </summary>
        public async Task<IndexResponse> IndexGraphicApp(GraphicApp app)
        {
            // If enrichment throws, the error is logged and the document is still sent with
            // whatever fields were set before the exception.
            try
            {
                app.AppId = AppId;
                app.ParentSiteID = SiteId;
                app.Breadcrumb = BuildBreadcrumb(app);
                app.Suggest = BuildSuggest(app);
                app.Tags = BuildTags(app);
                app._primarySearch = app.Title;
                if (!string.IsNullOrWhiteSpace(app.Description))
                {
                    app._secondarySearch = app.Description;
                }

                var regularFields = new string[]
                    {
                        app.Caption,
                        app.Author,
                        app.CopyrightNotice,
                        app.Instructions
                    };
                app._regularSearch = String.Join(" ", regularFields);
            }
            catch (Exception ex)
            {
                Logger.Error("GraphicApp individual indexing error for app id: " + app.AppId + " and item id: " + app.Id + ": " + ex.Message + ex.StackTrace);
            }
            // No index is named; the target comes from DefaultMappingFor in the constructor.
            return await EsClient.IndexDocumentAsync<GraphicApp>(app);
        }

        public async Task<DeleteResponse> DeleteGraphicApp(GraphicApp app)
        {
            // Checking existence first makes a missing document return null instead of a not-found
            // delete response.
            var response = await EsClient.DocumentExistsAsync<GraphicApp>(DocumentPath<GraphicApp>.Id(app.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync<GraphicApp>(DocumentPath<GraphicApp>.Id(app.Id).Index(IndexName));
            }
            return null;
        }

        #region Private

        /// <summary>
        /// Creates a single-shard index with no replicas and reports success by checking that the
        /// index exists afterwards, not by reading the create response.
        /// </summary>
        protected bool CreateIndex(string name)
        {
            var indexSettings = new IndexSettings();
            indexSettings.NumberOfReplicas = 0;
            indexSettings.NumberOfShards = 1;
            var indexConfig = new IndexState
            {
                Settings = indexSettings
            };

            var response = EsClient.Indices.Create(name, c => c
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
                    .Analysis(a => a.Analyzers(ad => ad.Standard("lowercase_stop", st => st.StopWords("_english_"))))
                )
                .Mappings(m => m.Map<GraphicApp>(mp => mp.AutoMap().Properties(ps => ps
                    .Completion(cn => cn.Name(p => p.Suggest))
                    .Text(t => t.Name(n => n._primarySearch).Analyzer("lowercase_stop"))
                    .Text(t => t.Name(n => n._secondarySearch).Analyzer("lowercase_stop"))
                    .Text(t => t.Name(n => n._regularSearch).Analyzer("lowercase_stop"))
                ))).Aliases(a => a.Alias("graphicapp"))
            );
            return IndexExists(name);
        }

        protected async Task<DeleteIndexResponse> DeleteIndex(string name)
        {
            return await EsClient.Indices.DeleteAsync(name);
        }

        /// <summary>
        /// Builds the path site, then application, then one entry per category, using three
        /// repository lookups per record, so bulk reindexing runs them once for each item.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(GraphicApp app)
        {
            var breadcrumb = new Breadcrumb() { Path = new List<KeyValuePair<string, string>>() };
            var appCommand = new Database.Command.Applications.FindApplication(Repository, AppId);
            appCommand.execute();
            // This holds the application record from FindApplication, not a GraphicApp item.
            var graphicApp = appCommand.Result();

            var siteCommand = new Database.Command.Sites.FindSite(Repository, graphicApp.ParentSiteID);
            siteCommand.execute();
            var site = siteCommand.Result();
            // For example, site Id 7 gives "/Site/view.cfm?siteID=7".
            breadcrumb.Path.Add(new KeyValuePair<string, string>(site.Title, String.Format("/Site/view.cfm?siteID={0}", site.Id)));

            //Nested param app ID
            string nestedAppLinkFormat = graphicApp.Link + "?appID={0}";
            // For example, an application with Link L and Id 12 gives L followed by "?appID=12".
            breadcrumb.Path.Add(new KeyValuePair<string, string>(graphicApp.Title, String.Format(nestedAppLinkFormat, graphicApp.Id)));

            // Lists the categories of this record within the application; no categories leaves
            // only the site and application entries.
            var categoriesCommand = new Database.Command.GraphicApps.ListGraphicAppCategories(Repository, graphicApp.Id, app.Id);
            categoriesCommand.execute();
            var categories = categoriesCommand.Result();
            foreach(var category in categories)
            {
                breadcrumb.Path.Add(new KeyValuePair<string, string>(category.Name, String.Format("/GraphicApp/view_items.cfm?MenuID={0}&CategoryID={1}", graphicApp.Id, category.Id)));
            }

            return breadcrumb;
        }

        protected Nest.CompletionField BuildSuggest(GraphicApp app)
        {
            // The title is always an input; the description is added only when it is not blank.
            var suggestWords = new List<string>
            {
                app.Title
            };
            if (!string.IsNullOrWhiteSpace(app.Description))
            {
                suggestWords.Add(app.Description);
            }

            return new Nest.CompletionField
            {
                Input = suggestWords.ToArray()
            };
        }

        /// <summary>
        /// Stores tag IDs as strings rather than tag names, in the order ListTags returns them, and
        /// returns an empty array when there are none.
        /// </summary>
        protected string[] BuildTags(GraphicApp app)
        {
            var tagList = new List<string>();
            var command = new Database.Command.Tags.ListTags(Repository, AppId, app.Id);
            command.execute();
            var tags = command.Result();
            foreach (var tag in tags)
            {
                tagList.Add(tag.TagID.ToString());
            }
            return tagList.ToArray();
        }
        #endregion

    }
}
