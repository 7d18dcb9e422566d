/*
 * Keeps an Elasticsearch index of library items for one application in step with the repository.
 * The constructor connects to a single local node and creates the index if it is missing.
 * BulkIndexAll compares the current item count and hash with the last recorded task history; when
 * they differ, or the task forces it, it rebuilds the index, enriches each item and sends one bulk
 * request, then records a new history entry. IndexLibrary and DeleteLibrary handle single items,
 * while BulkDeleteAll removes every listed item and then drops the index. Enrichment (breadcrumb,
 * suggestions, tags, search fields) changes the passed-in Library objects in place, and AppId and
 * SiteId, fixed at construction, scope every query and stamped field.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Libraries;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Tags;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Instances resolved through an Autofac proxy have their calls routed through
    /// InvocationLogger.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class LibraryIndexingService : BaseIndexingService, IBulkIndexingService, ILibraryIndexingService
    {
        /// <summary>
        /// Stamped as ParentSiteID on each indexed document, while BuildBreadcrumb takes its site
        /// from the application record instead.
        /// </summary>
        protected int SiteId;
        protected int AppId;

        public LibraryIndexingService(IRepository repository, ILogger logger, string indexName, int siteId, int appId)
        {
            Repository = repository;
            Logger = logger;
            IndexName = indexName;
            AppId = appId;
            SiteId = siteId;
            var uri = new System.Uri("http://localhost:9200");
            // Mapping Library to IndexName lets calls without an explicit index, such as
            // IndexDocumentAsync in IndexLibrary, reach this index.
            var connectionSettings = new ConnectionSettings(new SingleNodeConnectionPool(uri), JsonNetSerializer.Default).DefaultMappingFor<Library>(m => m.IndexName(IndexName));

            EsClient = new ElasticClient(connectionSettings);
            // Creating the index here means it carries the analyzer and mappings from CreateIndex
            // before any document is written.
            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }
        }

        public bool HasItems()
        {
            ListLibrary command = new ListLibrary(Repository, AppId);
            // A failed query and an empty result both yield false, so callers cannot tell them
            // apart.
            if (!command.execute())
            {
                return false;
            }

            IEnumerable<Library> books = command.Result();
            return books.Count() > 0;
        }

        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            ListLibrary command = new ListLibrary(Repository, AppId);

            if (!command.execute())
            {
                throw new System.Exception("BulkIndexAll failed!");
            }

            IEnumerable<Library> books = command.Result();
            int totalErrors = 0;

            string hash = ETag(books);
            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);
            historyCommand.execute();
            BulkIndexTaskHistory history = historyCommand.Result();
            // Rebuild only on change. For example, if history records 120 items and the current
            // list also has 120 with the same hash, null is returned and the index is left
            // untouched; 121 items, a new hash or Force triggers a rebuild.
            if (history.ItemCount != books.Count() || history.ETag != hash || task.Force)
            {
                // Dropping and recreating the index clears documents for items that no longer
                // exist in the repository.
                if (IndexExists(IndexName))
                {
                    EsClient.Indices.Delete(IndexName);
                }
                CreateIndex(IndexName);

                var bulkIndexer = new BulkDescriptor();

                foreach (Library book in books)
                {
                    // Enrichment and queuing share this try, so an item that throws is counted and
                    // logged but never added to the bulk request.
                    try
                    {
                        book.AppId = AppId;

                        book.ParentSiteID = SiteId;
                        book.Breadcrumb = BuildBreadcrumb(book);
                        book.Suggest = BuildSuggest(book);

                        book.Tags = BuildTags(book);

                        book._primarySearch = book.Title;

                        if (!string.IsNullOrWhiteSpace(book.Description))
                        {
                            book._secondarySearch = book.Description;
                        }

                        // string.Join treats null entries as empty, so missing fields leave extra
                        // spaces. Author "Smith" with the other four null gives "Smith" followed
                        // by four spaces.
                        string[] regularFields = {
                        book.LibraryAuthor,
                        book.Library_Num,
                        book.Location,
                        book.Post,
                        book.Reference_Num
                    };
                        book._regularSearch = string.Join(" ", regularFields);

                        bulkIndexer.Index<Library>(i => i
                            .Document(book)
                            .Id(book.Id)
                            .Index(IndexName)
                        );
                    }
                    catch (System.Exception e)
                    {
                        totalErrors++;
                        Logger.Error("Library bulk index all error for app id: " + book.AppId + " and item id: " + book.Id + ": " + e.Message + e.StackTrace);
                    }
                }
                // Counts items queued, not items Elasticsearch accepted. With 10 items and 2
                // enrichment failures this is 8, even if the server later rejects some of them.
                int totalIndexed = books.Count() - totalErrors;
                var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;
                var errors = "";
                BulkResponse response = null;
                // With nothing queued, no request is sent, the response stays null and history is
                // still recorded with an empty error text.
                if (operationsCount > 0)
                {
                    response = await EsClient.BulkAsync(bulkIndexer);
                    errors = response.IsValid ? "" : response.DebugInformation;
                }

                // This entry supplies the count and hash that the next run compares against.
                var addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
                addHistory.execute();
                return response;
            }
            return null;
        }

        /// <summary>
        /// Deletes every listed document, then drops the whole index; the index is not recreated
        /// here.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAll()
        {
            ListLibrary command = new ListLibrary(Repository, AppId);

            if (!command.execute())
            {
                throw new System.Exception("BulkDeleteAll failed!");
            }

            IEnumerable<Library> books = command.Result();

            var bulkIndexer = new BulkDescriptor();

            foreach (Library book in books)
            {
                bulkIndexer.Delete<Library>(i => i
                    .Document(book)
                    .Id(book.Id)
                    .Index(IndexName)
                );
            }

            BulkResponse response = await EsClient.BulkAsync(bulkIndexer);
            DeleteIndexResponse deleteIndex = await DeleteIndex(IndexName);
            return response;
        }

        /// <summary>
        /// Enrichment errors are logged but not rethrown. The document is still indexed with
        /// whatever fields were set before the exception, in the index given by the default
        /// mapping.
        /// </summary>
        public async Task<IndexResponse> IndexLibrary(Library app)
        {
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

                string[] regularFields = {
                        app.LibraryAuthor,
                        app.Library_Num,
                        app.Location,
                        app.Post,
                        app.Reference_Num
                    };
                app._regularSearch = string.Join(" ", regularFields);
            }
            catch (System.Exception e)
            {
                Logger.Error("Library individual indexing error for app id: " + app.AppId + " and item id: " + app.Id + ": " + e.Message + e.StackTrace);
            }
            return await EsClient.IndexDocumentAsync(app);
        }

        /// <summary>
        /// Checks for the document first and returns null when it is absent, so a missing document
        /// is not reported as a failed delete.
        /// </summary>
        public async Task<DeleteResponse> DeleteLibrary(Library app)
        {
            ExistsResponse response = await EsClient.DocumentExistsAsync<Library>(new DocumentPath<Library>(app.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync<Library>(new DocumentPath<Library>(app.Id).Index(IndexName));
            }
            return null;
        }

        /// <summary>
        /// Returns the result of IndexExists after the create call rather than the create response
        /// itself.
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

            // One shard, no replicas. BM25 with b = 0 turns off document-length normalization, so
            // long and short texts score a term the same way, and k1 = 1.2 sets term-frequency
            // saturation. The lowercase_stop analyzer is the standard analyzer with English stop
            // words removed.
            EsClient.Indices.Create(name, c => c
                .InitializeUsing(indexConfig)
                .Settings(s => s.NumberOfReplicas(indexSettings.NumberOfReplicas)
                    .NumberOfShards(indexSettings.NumberOfShards)
                    .Similarity(sd => sd
                        .BM25("default", bm => bm
                            .B(0)
                            .K1(1.2)
                        )
                    )
                    .Analysis(a => a
                        .Analyzers(an => an
                            .Standard("lowercase_stop", st => st
                                .StopWords("_english_")
                            )
                        )
                    )
                )
                .Mappings(m => m
                    .Map<Library>(mp => mp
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
                    .Alias("library")
                )
            );

            return IndexExists(name);
        }

        protected async Task<DeleteIndexResponse> DeleteIndex(string name)
        {
            return await EsClient.Indices.DeleteAsync(name);
        }

        /// <summary>
        /// Builds a site, then application, then optional category path. It runs repository lookups
        /// for each item, so a bulk run repeats the application and site queries once per item.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(Library libraryItem)
        {
            Breadcrumb breadcrumb = new Breadcrumb();
            breadcrumb.Path = new List<KeyValuePair<string, string>>();

            FindApplication command = new FindApplication(Repository, AppId);
            command.execute();
            Application application = command.Result();

            FindSite siteCommand = new FindSite(Repository, application.ParentSiteID);
            siteCommand.execute();
            Site site = siteCommand.Result();

            breadcrumb.Path.Add(new KeyValuePair<string, string>(site.Title, string.Format("/Site/view.cfm?siteID={0}", site.Id)));

            // For example, Link "/Library/index.cfm" with application Id 7 gives
            // "/Library/index.cfm?appID=7".
            string libraryLink = application.Link + "?appID={0}";
            breadcrumb.Path.Add(new KeyValuePair<string, string>(application.Title, string.Format(libraryLink, application.Id)));

            // A CategoryID of 0 is treated as no category, so the path then stops at the
            // application.
            if (libraryItem.CategoryID != 0)
            {
                FindLibraryCategory findCategory = new FindLibraryCategory(Repository, AppId, libraryItem.CategoryID);
                findCategory.execute();
                Category category = findCategory.Result();

                breadcrumb.Path.Add(new KeyValuePair<string, string>(category.Name, string.Format("/Library/view_items.cfm?appID={0}&CategoryID={1}", AppId, libraryItem.CategoryID)));
            }
            return breadcrumb;
        }

        /// <summary>
        /// The title is always a suggestion input, and the description is added only when it is not
        /// blank.
        /// </summary>
        protected CompletionField BuildSuggest(Library app)
        {
            List<string> input = new List<string> { app.Title };
            if (!string.IsNullOrWhiteSpace(app.Description))
            {
                input.Add(app.Description);
            }
            return new CompletionField()
            {
                Input = input.ToArray()
            };
        }

        /// <summary>
        /// Stores tag IDs as strings, not tag names, and returns an empty array when the item has
        /// no tags.
        /// </summary>
        protected string[] BuildTags(Library app)
        {
            List<string> tags = new List<string>();
            ListTags command = new ListTags(Repository, AppId, app.Id);
            command.execute();
            IEnumerable<Tag> availableTags = command.Result();
            foreach (Tag tag in availableTags)
            {
                tags.Add(tag.TagID.ToString());
            }

            return tags.ToArray();
        }
    }
}
