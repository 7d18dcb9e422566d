/*
 * Builds and maintains a search index of company store items for one application and site in
 * Elasticsearch. The constructor connects the client, maps CompanyStore documents to the given
 * index name and creates that index if it is absent. BulkIndexAll compares the current item list
 * with the last recorded bulk-index history and rebuilds the whole index only when the data
 * changed or a rebuild is forced, then records a new history row. Indexing, whether bulk or
 * single, enriches each item first with a breadcrumb, completion suggestions, tag IDs and three
 * search text fields. The delete methods remove single documents or every document plus the index
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.CompanyStores;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Tags;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using Serilog;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Public calls are routed through the InvocationLogger interceptor when the class is resolved
    /// through an Autofac dynamic proxy.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class CompanyStoreIndexingService : BaseIndexingService, IBulkIndexingService, ICompanyStoreIndexingService
    {
        /// <summary>
        /// Site and application IDs are stamped onto every document indexed and scope the
        /// repository queries for items, tags and history.
        /// </summary>
        protected int SiteId;
        protected int AppId;

        public CompanyStoreIndexingService(IRepository repository, ILogger logger, string indexName, int siteId, int appId)
        {
            Repository = repository;
            Logger = logger;
            IndexName = indexName;
            AppId = appId;
            SiteId = siteId;

            var node = new Uri("http://localhost:9200");
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(node), JsonNetSerializer.Default);
            // With this default mapping, calls that name no index, such as IndexDocumentAsync,
            // write to IndexName.
            settings.DefaultMappingFor<CompanyStore>(m => m.IndexName(IndexName));
            EsClient = new ElasticClient(settings);

            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }
        }

        /// <summary>
        /// Returns false both when the listing command fails and when it succeeds with no items.
        /// </summary>
        public bool HasItems()
        {
            var command = new ListCompanyStores(Repository, AppId);
            if (!command.execute())
            {
                return false;
            }

            var companyStores = command.Result();
            return companyStores.Count() > 0;
        }

        /** Bulk update index records **/
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListCompanyStores(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }

            var products = command.Result();
            var hash = ETag(products);
            var totalErrors = 0;
            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);
            historyCommand.execute();
            var history = historyCommand.Result();
            // The rebuild runs when the item count or content hash differs from the last history,
            // or when forced; for example a last history of 10 items against 11 items now triggers
            // it, while an identical list returns null without touching the index.
            if ((history.ItemCount != products.Count() || history.ETag != hash) || task.Force)
            {
                // The index is dropped and recreated so documents for items no longer in the
                // catalogue do not survive the rebuild; a missing index is created all the same.
                if (IndexExists(IndexName))
                {
                    EsClient.Indices.Delete(IndexName);
                }
                CreateIndex(IndexName);

                var bulkIndexer = new BulkDescriptor();
                foreach (var product in products)
                {
                    try
                    {
                        // Enrichment happens before the document is added, so a failure in any
                        // builder skips only that item and counts it as an error.
                        product.AppId = AppId;
                        product.ParentSiteID = SiteId;
                        product.Breadcrumb = BuildBreadcrumb(product);
                        product.Suggest = BuildSuggest(product);
                        product.Tags = BuildTags(product);
                        // Title feeds the highest-priority search field; OneLineDesc fills the
                        // secondary field only when it has visible text.
                        product._primarySearch = product.Title;
                        
                        if (!string.IsNullOrWhiteSpace(product.OneLineDesc))
                        {
                            product._secondarySearch = product.OneLineDesc;
                        }

                        var regularFields = new[] { product.Description, product.Brand, product.DeliveryInstructions, product.Location,
                                                    product.Manufacturer, product.Supplier, product.Warranty, product.FileDesc, product.FileName,
                                                    product.ProductNumber, product.AdministrationNotes };
                        // string.Join treats null elements as empty, so missing fields just leave
                        // extra spaces in the combined text.
                        product._regularSearch = string.Join(" ", regularFields);

                        bulkIndexer.Index<CompanyStore>(i => i
                            .Document(product)
                            .Id(product.Id)
                            .Index(IndexName));
                    }
                    catch (Exception ex)
                    {
                        totalErrors++;
                        Logger.Error("CompanyStore bulk index all error for app id: " + product.AppId.ToString() + " and item id: " + product.Id.ToString() + ": " + ex.Message + ex.StackTrace);
                    }
                }

                // For example, 20 items with 2 failing enrichment are recorded as 18 indexed and 2
                // errors.
                var totalIndexed = products.Count() - totalErrors;
                var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;

                var errors = "";
                BulkResponse response = null;

                // When no operation was queued (no items, or all failed) no bulk request is sent,
                // the response stays null and the history still records the run with empty errors.
                if (operationsCount > 0)
                {
                    response = await EsClient.BulkAsync(bulkIndexer);
                    // DebugInformation is kept only for an invalid response, so a successful run
                    // stores an empty error string in the history.
                    errors = response.IsValid
                            ? ""
                            : response.DebugInformation;
                }

                // The new history row stores the hash and count that the next BulkIndexAll
                // compares against.
                var addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
                addHistory.execute();

                return response;
            }

            return null;
        }

        /// <summary>
        /// Queues a delete per listed item, sends them as one bulk request, then drops the whole
        /// index; the returned response is the bulk one, not the index deletion.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListCompanyStores(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }

            var items = command.Result();

            var bulkIndexer = new BulkDescriptor();
            foreach (var item in items)
            {
                bulkIndexer.Delete<CompanyStore>(i => i
                           .Document(item)
                           .Id(item.Id)
                           .Index(IndexName));
            }

            var response = await EsClient.BulkAsync(bulkIndexer);
            var deleteIndex = await DeleteIndex(IndexName);

            return response;
        }

        /** Individual records **/
        public async Task<IndexResponse> IndexCompanyStore(CompanyStore app)
        {
            try
            {
                app.AppId = AppId;
                app.ParentSiteID = SiteId;
                app.Breadcrumb = BuildBreadcrumb(app);
                app.Suggest = BuildSuggest(app);
                app.Tags = BuildTags(app);
                app._primarySearch = app.Title;
                if (!string.IsNullOrWhiteSpace(app.OneLineDesc))
                {
                    app._secondarySearch = app.OneLineDesc;
                }
                var regularFields = new[] { app.Description, app.Brand, app.DeliveryInstructions, app.Location,
                                            app.Manufacturer, app.Supplier, app.Warranty, app.FileDesc, app.FileName,
                                            app.ProductNumber, app.AdministrationNotes };
                app._regularSearch = string.Join(" ", regularFields);
            }
            catch (Exception e)
            {
                Logger.Error("CompanyStore individual indexing error for app id: " + app.AppId.ToString() + " and item id: " + app.Id.ToString() + ": " + e.Message + e.StackTrace);
            }
            
            return await EsClient.IndexDocumentAsync(app);
        }

        public async Task<DeleteResponse> DeleteCompanyStore(CompanyStore app)
        {
            // Existence is checked first so that a missing document yields null instead of a
            // delete call.
            var response = await EsClient.DocumentExistsAsync<CompanyStore>(new DocumentPath<CompanyStore>(app.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync<CompanyStore>(new DocumentPath<CompanyStore>(app.Id).Index(IndexName));
            }

            return null;
        }

        /** Manage index **/
        protected bool CreateIndex(string name)
        {
            // One shard and no replicas; these values are passed to both InitializeUsing and the
            // explicit Settings block.
            var indexSettings = new IndexSettings();
            indexSettings.NumberOfReplicas = 0;
            indexSettings.NumberOfShards = 1;

            var indexConfig = new IndexState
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
                            .B(0.0)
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
                    .Map<CompanyStore>(mp => mp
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
                    )
                )
                .Aliases(a => a
                    .Alias("companystore")
                )
            );

            // Success is judged by asking the cluster whether the index now exists, not by the
            // create response.
            return IndexExists(name);
        }

        protected async Task<DeleteIndexResponse> DeleteIndex(string name)
        {
            return await EsClient.Indices.DeleteAsync(name);
        }

        /// <summary>
        /// The path runs site, application, category and, when present, subcategory, giving three
        /// or four entries of title and link; each call issues three or four repository lookups per
        /// item.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(CompanyStore app)
        {
            var breadcrumb = new Breadcrumb();
            breadcrumb.Path = new List<KeyValuePair<string, string>>();

            var applicationCommand = new FindApplication(Repository, AppId);
            applicationCommand.execute();
            var application = applicationCommand.Result();

            var siteCommand = new FindSite(Repository, application.ParentSiteID);
            siteCommand.execute();
            var site = siteCommand.Result();

            breadcrumb.Path.Add(new KeyValuePair<string, string>(site.Title, $"/Site/view.cfm?siteID={site.Id}"));

            // For example, a Link of /Store/index.cfm and an Id of 7 produce
            // /Store/index.cfm?appID=7.
            var path = application.Link + "?appID={0}";
            breadcrumb.Path.Add(new KeyValuePair<string, string>(application.Title, string.Format(path, application.Id)));

            var categoryCommand = new FindCompanyStoreCategory(Repository, AppId, app.CategoryID);
            categoryCommand.execute();
            var category = categoryCommand.Result();
            breadcrumb.Path.Add(new KeyValuePair<string, string>(category.Name, $"/CompanyStore/view.cfm?MenuID={AppId}&CategoryID={app.CategoryID}&template=viewitems&viewall=1"));

            // A null or 0 SubCategoryID means no subcategory, so the breadcrumb stops at the
            // category.
            if (app.SubCategoryID != null && app.SubCategoryID != 0)
            {
                var subcategoryCommand = new FindCompanyStoreSubCategory(Repository, AppId, (int)app.SubCategoryID);
                subcategoryCommand.execute();
                var subCategory = subcategoryCommand.Result();
                breadcrumb.Path.Add(new KeyValuePair<string, string>(subCategory.Name, $"/CompanyStore/view.cfm?MenuID={AppId}&CategoryID={app.CategoryID}&SubCategoryID={app.SubCategoryID}&template=viewitems&viewall=1"));
            }

            return breadcrumb;
        }

        /// <summary>
        /// The completion inputs are the title plus the one-line description when it is not blank,
        /// so either can be matched by prefix.
        /// </summary>
        protected CompletionField BuildSuggest(CompanyStore app)
        {
            var list = new List<string> { app.Title };
            if (!string.IsNullOrWhiteSpace(app.OneLineDesc))
            {
                list.Add(app.OneLineDesc);
            }

            var suggest = new CompletionField();
            suggest.Input = list.ToArray();
            return suggest;
        }

        /// <summary>
        /// Tags are stored as the string form of each tag ID linked to this item in this
        /// application, giving an empty array when none are linked.
        /// </summary>
        protected string[] BuildTags(CompanyStore app)
        {
            var list = new List<string>();
            var command = new ListTags(Repository, AppId, app.Id);
            command.execute();
            var products = command.Result();

            foreach (var product in products)
            {
                list.Add(product.TagID.ToString());
            }

            return list.ToArray();
        }
    }
}
