/*
 * Keeps a search index of one application's items in step with the database, using Elasticsearch
 * through the NEST client. The constructor builds the client, creates the index with its
 * analyzers, mappings and alias when it is missing, and registers the "attachments" ingest
 * pipeline that every index request here runs through. Items without an uploaded file get
 * breadcrumb, suggestion, tag and field data and are sent together in one bulk request. Items with
 * a file are sent one at a time through IndexAppBuilder, which first reads the file into Base64
 * Content for the pipeline to extract. BulkIndexAll also records a history row, and it skips the
 * work when the item count and ETag match the last recorded run, unless the task is forced.
 */
using Autofac.Extras.DynamicProxy;
using Elasticsearch.Net;
using BribeRix.Database;
using BribeRix.Database.Command;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.Apps;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Tags;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using Nest;
using Nest.JsonNetSerializer;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static Newtonsoft.Json.JsonConvert;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Calls made through the container's proxy are passed to InvocationLogger before they reach
    /// these methods.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class AppBuilderIndexingService : BaseIndexingService, IBulkIndexingService, IAppBuilderIndexingService
    {
        /// <summary>
        /// Stamped onto every indexed document as ParentSiteID.
        /// </summary>
        protected int SiteId;
        /// <summary>
        /// Scopes every database lookup in this class and is stamped onto every document,
        /// overriding whatever AppId the item carried.
        /// </summary>
        protected int AppId;
        /// <summary>
        /// Attached to the index only when CreateIndex builds it, so changing it later has no
        /// effect on an index that already exists.
        /// </summary>
        protected string Alias;
        /// <summary>
        /// Used here only to format the maximum file size in the skip log message.
        /// </summary>
        protected UtilityHelper UtilityHelper;
        /// <summary>
        /// Supplies the drive, file path, maximum size and extension settings that
        /// SetFileUploadPathAndContent reads.
        /// </summary>
        protected IAppSettingService AppSettingService;
        public AppBuilderIndexingService(IRepository repository, ILogger logger, IAppSettingService appSettingService, string indexName, int siteId, int appId, string alias = "appbuilder")
        {
            Repository = repository;
            Logger = logger;
            AppSettingService = appSettingService;
            IndexName = indexName;
            AppId = appId;
            SiteId = siteId;
            Alias = alias;
            UtilityHelper = new UtilityHelper();
            // Every instance talks to a single fixed node; there is no failover to other nodes.
            var uri = new Uri("http://localhost:9200");
            // The default mapping sends AppBuilder documents to IndexName, which lets
            // IndexAppBuilder call IndexAsync without naming an index.
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(uri), JsonNetSerializer.Default)
                .DefaultMappingFor<AppBuilder>(m => m.IndexName(IndexName));
            EsClient = new Nest.ElasticClient(settings);
            // The index has to exist before documents arrive. Otherwise Elasticsearch would create
            // it with dynamic mappings, and the custom analyzers, completion field and alias would
            // be missing.
            if (!IndexExists(IndexName))
            {
                //Create the index and pipeline
                CreateIndex(IndexName);
            }

            // This runs on every construction, not only when the index is new. Ingest pipelines
            // live at cluster level and are overwritten by a put, so each index call that names
            // "attachments" finds the current definition.
            CreatePipeline();
        }
        /// <summary>
        /// Returns false both when the list command fails and when it succeeds with no items, so
        /// callers cannot tell the two cases apart.
        /// </summary>
        public bool HasItems()
        {
            // The list is reloaded from the database on every call; nothing is cached.
            var command = new ListAppBuilder(Repository, AppId);
            if (!command.execute())
            {
                return false;
            }

            var items = command.Result();
            return items.Count() > 0 ? true : false;
        }
        /// <summary>
        /// Returns the bulk response only when at least one item without a file was queued. It
        /// returns null when the index was already up to date, and also when every item went
        /// through the single-document path.
        /// </summary>
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            bool doBulk = false;
            var command = new ListAppBuilder(Repository, AppId);
            if (!command.execute())
            {
                // A failed listing stops the run before any history row is written.
                throw new Exception($"{nameof(BulkIndexAll)} failed!");
            }
            var apps = command.Result();
            Logger.Information($"Starting index for appID: [{AppId}]");
            // The hash is taken over the list as loaded, before the reordering below.
            var hash = ETag(apps);
            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);
            historyCommand.execute();
            var history = historyCommand.Result();
            var totalErrors = 0;
            // Example: the last history recorded 40 items, and the database now returns 41. The
            // counts differ, so everything is reindexed. With 40 items and the same ETag, nothing
            // is sent and no new history row is added, unless Force is set.
            if (history.ItemCount != apps.Count() || history.ETag != hash || task.Force)
            {
                // The index may have been removed by BulkDeleteAll since construction, so it is
                // recreated here. The pipeline is cluster-level and does not go away with the
                // index.
                if (!IndexExists(IndexName))
                {
                    CreateIndex(IndexName);
                }
                var bulkIndexer = new BulkDescriptor();
                // Sorting by Id gives the bulk request a stable item order.
                apps = apps.OrderBy(app => app.Id);
                Logger.Debug($"Reordered items by item ID for app: {AppId}");
                foreach (var app in apps)
                {
                    // Items with a file need their bytes read and Base64-encoded, so each one is
                    // indexed on its own. Each of these costs a separate request instead of
                    // joining the bulk request.
                    if (app.FileUploadID.HasValue)
                    {
                        try
                        {
                            var single = await IndexAppBuilder(app);
                            if (!single.IsValid) throw new Exception(single.DebugInformation);
                        }
                        catch (Exception e)
                        {
                            // The error is counted and logged, and the loop moves on, so one
                            // failing file does not abort the run.
                            totalErrors++;
                            Logger.Error("Appbuilder bulk index all with attachment error for app id: " + app.AppId + " and item id: " + app.Id + ": " + e.Message + e.StackTrace);
                        }
                        // The continue keeps an item with a file out of the bulk request, so it is
                        // not indexed twice.
                        continue;
                    }
                    else
                    {
                        // Content is cleared so the attachment pipeline has no file data to
                        // extract for this item.
                        doBulk = true;
                        app.Content = "";
                        app.ParentSiteID = SiteId;
                        app.AppId = AppId;
                        try
                        {
                            // Each builder below runs its own database queries, so every item
                            // costs several round trips.
                            app.Breadcrumb = BuildBreadcrumb(app);
                            app.Suggest = BuildSuggest(app);
                            app.Tags = BuildTags(app);
                            // Title feeds the "lowercase_stop" analysed field. Description is
                            // copied only when it has visible text, so a blank description is not
                            // indexed.
                            app._primarySearch = app.Title;

                            if (!string.IsNullOrWhiteSpace(app.Description))
                            {
                                app._secondarySearch = app.Description;
                            }

                            var fieldsCommand = new AppBuilderFields(Repository, AppId, app.Id);

                            // If the fields command fails, Fields keeps whatever value the item
                            // already had, and indexing continues.
                            if (fieldsCommand.execute())
                                app.Fields = fieldsCommand.Result();


                            bulkIndexer.Index<AppBuilder>(i => i.Document(app).Id(app.Id).Index(IndexName).Pipeline("attachments"));
                        }
                        catch (Exception e)
                        {
                            totalErrors++;
                            Logger.Error("Appbuilder bulk index all error for app id: " + app.AppId + " and item id: " + app.Id + ": " + e.Message + e.StackTrace);
                        }
                    }
                }
                // The cast reaches the operations list that BulkDescriptor does not expose
                // directly. It is zero when every item without a file failed during preparation.
                var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;
                if (doBulk && operationsCount > 0)
                {
                    var response = await EsClient.BulkAsync(bulkIndexer);
                    var errors = !response.IsValid ? response.DebugInformation : "";
                    // Example: 50 items with 3 preparation failures record 47 as indexed. Failures
                    // reported inside the bulk response are stored only in the errors text, not
                    // subtracted here.
                    var totalIndexed = apps.Count() - totalErrors;
                    var addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
                    addHistory.execute();

                    return response;
                }
                else
                {
                    // The history row is still written when no bulk request was sent, so the next
                    // run can compare against this count and hash.
                    var totalIndexed = apps.Count() - totalErrors;
                    var addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, string.Empty, totalErrors);
                    addHistory.execute();
                }
            }
            return null;
        }

        /// <summary>
        /// Removes each listed item by id, then deletes the whole index. The returned value is the
        /// bulk delete response; the index deletion result is discarded.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListAppBuilder(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception($"{nameof(BulkDeleteAll)} failed!");
            }
            var items = command.Result();
            var bulkIndexer = new BulkDescriptor();

            foreach (var item in items)
            {
                bulkIndexer.Delete<AppBuilder>(i => i.Document(item).Id(item.Id).Index(IndexName));
            }

            var response = await EsClient.BulkAsync(bulkIndexer);
            // After this, the index is gone until CreateIndex runs again, either in a new
            // constructor or in BulkIndexAll.
            var deleteIndex = await DeleteIndex(IndexName);
            return response;
        }

        /// <summary>
        /// Deletes only the given items, by Id, in one bulk request; there is no existence check,
        /// unlike DeleteAppBuilder.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAppBuilderItems(IEnumerable<AppBuilder> items)
        {
            var bulkIndexer = new BulkDescriptor();
            foreach (var item in items)
            {
                bulkIndexer.Delete<AppBuilder>(i => i.Document(item).Id(item.Id).Index(IndexName));
            }

            return await EsClient.BulkAsync(bulkIndexer);
        }

        /// <summary>
        /// Works like the loop in BulkIndexAll, without the ETag check, error count or history row.
        /// Failures are only logged, and null is returned when no item reached the bulk request.
        /// </summary>
        public async Task<BulkResponse> BulkIndexAppBuilderItems(IEnumerable<AppBuilder> items)
        {
            bool doBulk = false;
            var bulkIndexer = new BulkDescriptor();
            foreach (var item in items)
            {
                // Items with a file go through IndexAppBuilder one by one so their file content
                // can be read and sent through the pipeline.
                if (item.FileUploadID.HasValue)
                {
                    try
                    {
                        var single = await IndexAppBuilder(item);
                        if (!single.IsValid) throw new Exception(single.DebugInformation);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Appbuilder bulk indexing error with attachment for app id: " + item.AppId + " and item id: " + item.Id + ": " + ex.Message + ex.StackTrace);
                    }
                    continue;
                }
                else
                {
                    doBulk = true;
                    // Content is emptied because these items have no file for the attachment
                    // processor to read.
                    item.Content = "";
                    item.ParentSiteID = SiteId;
                    item.AppId = AppId;
                    try
                    {
                        item.Breadcrumb = BuildBreadcrumb(item);
                        item.Suggest = BuildSuggest(item);
                        item.Tags = BuildTags(item);
                        item._primarySearch = item.Title;

                        if (!string.IsNullOrWhiteSpace(item.Description))
                        {
                            item._secondarySearch = item.Description;
                        }

                        var fieldsCommand = new AppBuilderFields(Repository, AppId, item.Id);

                        if (fieldsCommand.execute())
                            item.Fields = fieldsCommand.Result();

                        bulkIndexer.Index<AppBuilder>(i => i.Document(item).Id(item.Id).Index(IndexName).Pipeline("attachments"));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Appbuilder bulk indexing error for app id: " + item.AppId + " and item id: " + item.Id + ": " + ex.Message + ex.StackTrace);
                    }
                }
            }

            var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;
            if (doBulk && operationsCount > 0)
            {
                return await EsClient.BulkAsync(bulkIndexer);
            }

            return null;
        }

        /// <summary>
        /// Prepares one item, including its file content, and indexes it through the attachments
        /// pipeline. The document id comes from the item's Id, and the index comes from the default
        /// mapping set in the constructor.
        /// </summary>
        public async Task<IndexResponse> IndexAppBuilder(AppBuilder app)
        {
            try
            {
                // This runs first. It resets Content and fills it only when the file passes the
                // size and extension checks.
                SetFileUploadPathAndContent(app);

                app.ParentSiteID = SiteId;
                app.AppId = AppId;
                app.Breadcrumb = BuildBreadcrumb(app);
                app.Suggest = BuildSuggest(app);
                app.Tags = BuildTags(app);
                app._primarySearch = app.Title;

                if (!string.IsNullOrWhiteSpace(app.Description))
                {
                    app._secondarySearch = app.Description;
                }

                var fieldsCommand = new AppBuilderFields(Repository, AppId, app.Id);

                if (fieldsCommand.execute())
                    app.Fields = fieldsCommand.Result();
            }
            catch (Exception e)
            {
                // Preparation failures are rethrown with the app and item ids in the message.
                // BulkIndexAll and BulkIndexAppBuilderItems rely on this to count and log them.
                throw new Exception("IndexAppBuilder individual indexing error for app id: " + app.AppId.ToString() + " and item id: " + app.Id.ToString() + ": " + e.Message + e.StackTrace);
            }

            // This call sits outside the try, so an invalid response comes back to the caller
            // instead of being wrapped.
            return await EsClient.IndexAsync(app, i => i.Pipeline("attachments"));
        }

        /// <summary>
        /// Returns null when the document is not in the index, so callers must handle a null
        /// response as well as an invalid one.
        /// </summary>
        public async Task<DeleteResponse> DeleteAppBuilder(AppBuilder app)
        {
            var response = await EsClient.DocumentExistsAsync(DocumentPath<AppBuilder>.Id(app.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync(DocumentPath<AppBuilder>.Id(app.Id).Index(IndexName));
            }

            return null;
        }

        #region helpers

        /// <summary>
        /// Builds the index with one shard and no replicas, and returns whether the index exists
        /// afterwards, not whether the create call succeeded.
        /// </summary>
        protected bool CreateIndex(string name)
        {
            var indexSettings = new IndexSettings { NumberOfReplicas = 0, NumberOfShards = 1 };
            var indexConfig = new IndexState
            {
                Settings = indexSettings
            };

            // The settings passed through InitializeUsing are set again in Settings, so both
            // routes carry the same shard and replica counts.
            EsClient.Indices.Create(name, c => c
                .InitializeUsing(indexConfig)
                .Settings(s =>
                    s.NumberOfReplicas(indexSettings.NumberOfReplicas)
                     .NumberOfShards(indexSettings.NumberOfShards)
                     .Similarity(sim => sim // Set similarity BM25 https://elasticsearch-doc.readthedocs.io/en/latest/guide/en/elasticsearch/guide/2.x/pluggable-similarites.html#configuration-0
                        .BM25("default", bm =>
                             bm.B(0.0)
                            .K1(1.2)
                         )
                     )
                     .Analysis(a => a
                         .Analyzers(ad => ad
                            .Custom("windows_path_hierarchy_analyzer", ca => ca
                                .Tokenizer("windows_path_hierarchy_tokenizer")
                            )
                            .Standard("lowercase_stop", st => st
                                .StopWords("_english_")
                            )
                         )
                         .Tokenizers(t => t                            
                            .PathHierarchy("windows_path_hierarchy_tokenizer", ph => ph
                                .Delimiter('\\')
                            )
                         )
                     )
                )
                .Mappings(ms => ms
                    .Map<AppBuilder>(mp => mp
                    .AutoMap()
                    .Properties(ps => ps
                        .Completion(cn => cn
                            .Name(p => p.Suggest)
                        )
                        .Text(s => s
                            .Name(n => n.FileUploadPath)
                            .Analyzer("windows_path_hierarchy_analyzer")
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
                        .Object<Attachment>(a => a
                            .Name(n => n.Attachment)
                            .AutoMap()
                        )
                    )
                    .DynamicTemplates(dts => dts
                        .DynamicTemplate("all_strings", dt => dt                            
                            .MatchMappingType("string")
                            .Mapping(dtm => dtm
                                .Text(dtmt => dtmt
                                    .Index()
                                    .CopyTo(ct => ct
                                        .Field("_regularSearch")
                                    )
                                )
                            )
                        )
                    )
                )
                )
                .Aliases(a => a
                    .Alias(Alias)
                )
            );

            return IndexExists(name);
        }

        /// <summary>
        /// The attachment processor parses the Base64 in Content into the Attachment object. The
        /// remove processor then drops Content, so the raw file bytes are not kept in the stored
        /// document.
        /// </summary>
        protected void CreatePipeline()
        {
            var pipeline = EsClient.Ingest.PutPipeline("attachments", p => p
                .Description("Document attachment pipeline")
                .Processors(pr => pr
                     .Attachment<AppBuilder>(a => a
                         .Field(f => f.Content)
                         .TargetField(f => f.Attachment)
                     )
                     .Remove<AppBuilder>(r => r
                        .Field(f => f.Field(x => x.Content))
                     )
                )
            );
        }


        protected async Task<DeleteIndexResponse> DeleteIndex(string name)
        {
            return await EsClient.Indices.DeleteAsync(name);
        }

        /// <summary>
        /// The first entry is the owning site and the second is the application. Each category of
        /// the item follows. Example: site 3, app 7 and one category 12 give three links, the last
        /// ending in MenuID=7&amp;CategoryID=12.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(AppBuilder app)
        {
            var breadcrumb = new Breadcrumb
            {
                Path = new List<KeyValuePair<string, string>>()
            };

            // The application is looked up from the service's AppId, not from the item, because
            // the item's AppId may not be set yet.
            var findApp = new FindApplication(Repository, AppId);
            findApp.execute();
            var application = findApp.Result();

            var findSite = new FindSite(Repository, application.ParentSiteID);
            findSite.execute();
            var site = findSite.Result();

            breadcrumb.Path.Add(new KeyValuePair<string, string>(site.Title, $"/Site/view.cfm?siteID={site.Id}"));
            breadcrumb.Path.Add(new KeyValuePair<string, string>(application.Title, $"/Apps/view.cfm?appID={application.Id}"));

            var listCategory = new ListAppBuilderCategories(Repository, application.Id, app.Id);
            listCategory.execute();
            var categories = listCategory.Result();

            foreach (var category in categories)
            {
                breadcrumb.Path.Add(new KeyValuePair<string, string>(category.Name, $"/Apps/view_items.cfm?MenuID={application.Id}&CategoryID={category.Id}"));
            }

            return breadcrumb;
        }

        protected string BuildLink(AppBuilder app)
        {
            return "";
        }

        /// <summary>
        /// Suggest inputs are the full title plus each space-separated word longer than one
        /// character. Example: "Annual Budget Plan" gives "Annual Budget Plan", "Annual", "Budget"
        /// and "Plan"; in "A Plan", the word "A" is dropped.
        /// </summary>
        protected CompletionField BuildSuggest(AppBuilder app)
        {

            var terms = new List<string>
            {
                app.Title
            };

            var components = string.Join(" ", terms).Split(' ').ToList();

            foreach (var component in components)
            {
                if (component.Length > 1)
                {
                    terms.Add(component);
                }
            }

            return new CompletionField
            {
                Input = terms.ToArray()
            };
        }

        /// <summary>
        /// Tag ids, not tag names, are stored as strings, so filters on Tags must use ids.
        /// </summary>
        protected string[] BuildTags(AppBuilder app)
        {
            var tags = new List<string>();

            var findTags = new ListTags(Repository, AppId, app.Id);
            findTags.execute();
            var allTags = findTags.Result();

            foreach (var tag in allTags)
            {
                tags.Add(tag.TagID.ToString());
            }

            return tags.ToArray();
        }

        /// <summary>
        /// The file path is built from the setting folder, the application's FilesFolder and the
        /// item's FileName. FileUploadPath is set even when the file is missing, while Content
        /// stays empty in that case and in every skipped case.
        /// </summary>
        protected void SetFileUploadPathAndContent(AppBuilder app)
        {
            // Content is cleared first so an item that is skipped or has no file never carries
            // content left over from earlier.
            app.Content = "";
            if (app.FileUploadID.HasValue)
            {
                var driveSetting = AppSettingService.FindAppSetting("Drive");
                var filePathSetting = AppSettingService.FindAppSetting("DirectFilePath");
                var maxFileSizeSetting = AppSettingService.FindAppSetting("ELASTIC_SEARCH_MAX_FILE_SIZE");
                var validExtensionsSetting = AppSettingService.FindAppSetting("ELASTIC_SEARCH_VALID_EXTENSIONS");

                try
                {
                    var command = new FindApplication(Repository, AppId);
                    if (command.execute())
                    {
                        var application = command.Result();

                        var parentFolder = driveSetting.Value == filePathSetting.Value ? driveSetting.Value : filePathSetting.Value;
                        var childFolder = application.FilesFolder;
                        var filePath = Path.Combine(parentFolder, childFolder);

                        app.FileUploadPath = Path.Combine(filePath, app.FileName);

                        if (Directory.Exists(filePath) && File.Exists(app.FileUploadPath))
                        {
                            string path = Path.GetFullPath(app.FileUploadPath);
                            FileInfo fileInfo = new FileInfo(path);
                            long maxFileSize;

                            //Only do a file size check if the setting exists and is valid.
                            if (long.TryParse(maxFileSizeSetting.Value, out maxFileSize))
                            {
                                //check file size now to determine if we should continue with attachment.
                                if (fileInfo.Length > maxFileSize)
                                {
                                    Logger.Information($"Skipping attachment for item: [{app.Id}] in app: [{AppId}]. File size exceeds maximum allowed setting of: {UtilityHelper.ConvertBytesToMB(maxFileSize)}MB");
                                    return;
                                }
                            }

                            //check file extension now to determine if we should attempt to attach.
                            var currentExtension = fileInfo.Extension.TrimStart('.').ToLower();
                            var validExtensions = new HashSet<string>(validExtensionsSetting.Value.Split(',').Select(e => e.Trim().ToLower()));

                            if (!validExtensions.Contains(currentExtension))
                            {
                                Logger.Information($"Skipping attachment for item: [{app.Id}] in app: [{AppId}] because it has an invalid file extension. Allowed extensions are: [{validExtensionsSetting.Value}]");
                                return;
                            }

                            //Conversion to Base64 is currently required by elasticsearch https://github.com/elastic/elasticsearch/issues/29774
                            app.Content = Convert.ToBase64String(File.ReadAllBytes(path));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"An error occurred while processing the file upload for item: [{app.Id}] in app: [{AppId}]. Error: {ex.Message}");
                    // The error is logged here and rethrown, and IndexAppBuilder wraps it again
                    // with the item ids.
                    throw;
                }
            }
        }

        #endregion
    }
}
