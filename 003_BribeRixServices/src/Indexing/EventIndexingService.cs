/*
 * Indexes one application's events into Elasticsearch and removes them again, with each instance
 * bound to one index name, site id and app id. The constructor connects to a single local node,
 * creates the index if it is absent and registers the "attachments" ingest pipeline, so every
 * later call assumes both exist. BulkIndexAll reads the events from the repository and enriches
 * each with a breadcrumb, suggestions, tags and search fields. Events with a file are sent one by
 * one through IndexEvent, so their file content can be Base64-encoded and extracted by the
 * pipeline; all other events go in a single bulk request. Each bulk run is recorded as a task
 * history, and that history decides whether the next run can be skipped.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Events;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Tags;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace BribeRix.Services.Indexing
{
    [Intercept(typeof(InvocationLogger))]
    public class EventIndexingService : BaseIndexingService, IBulkIndexingService, IEventIndexingService
    {
        /// <summary>
        /// Written into each document as ParentSiteID.
        /// </summary>
        protected int SiteId;
        /// <summary>
        /// Every repository query here filters on this id, and every indexed document is stamped
        /// with it.
        /// </summary>
        protected int AppId;
        protected UtilityHelper UtilityHelper;
        protected IAppSettingService AppSettingService;
        /// <summary>
        /// The constructor does network work: it may create the index and always puts the pipeline,
        /// so building an instance fails if the cluster is unreachable.
        /// </summary>
        public EventIndexingService(IRepository repository, ILogger logger, IAppSettingService appSettingService, string indexName, int siteId, int appId)
        {
            Repository = repository;

            Logger = logger;
            AppSettingService = appSettingService;
            IndexName = indexName;
            AppId = appId;
            SiteId = siteId;
            UtilityHelper = new UtilityHelper();

            var node = new Uri("http://localhost:9200");
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(node), JsonNetSerializer.Default)
                .DefaultMappingFor<Event>(m => m.IndexName(IndexName));

            EsClient = new ElasticClient(settings);

            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }
            // Runs on every construction; putting a pipeline under an existing id replaces it, so
            // this is repeatable.
            CreatePipeline();
        }

        /// <summary>
        /// A failed ListEvent query is reported as false, the same as an empty list.
        /// </summary>
        public bool HasItems()
        {
            var command = new ListEvent(Repository, AppId);

            if (!command.execute())
            {
                return false;
            }

            var results = command.Result();

            return results.Count() > 0;
        }
        /// <summary>
        /// Returns null when the run is skipped because nothing changed, and also when no event
        /// needed a bulk operation.
        /// </summary>
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListEvent(Repository, AppId);

            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }

            var events = command.Result();
            var totalErrors = 0;
            // This value is stored as the history's ETag and compared with the one from the
            // previous run to detect changes.
            var hash = ETag(events);

            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);

            historyCommand.execute();

            var history = historyCommand.Result();

            // Reindexing happens only if the item count or ETag differs from the last history, or
            // the task forces it. Example: last history 10 items with ETag X, 10 events now with
            // ETag X, Force false gives null and writes no new history.
            if (!(history.ItemCount == events.Count() && history.ETag == hash) || task.Force)
            {
                // The index may have been removed by BulkDeleteAll since construction, so it is
                // recreated here before any writes.
                if (!IndexExists(IndexName))
                {
                    CreateIndex(IndexName);
                }
                var bulkIndexer = new BulkDescriptor();

                foreach (var e in events)
                {
                    // Events with a file are indexed immediately one at a time through IndexEvent,
                    // which reads the file into Content; they never enter the bulk request.
                    if (e.FileName != null)
                    {
                        try
                        {
                            var single = await IndexEvent(e);
                            // An invalid response is turned into an exception so it is counted and
                            // logged like a thrown error.
                            if (!single.IsValid) throw new Exception(single.DebugInformation);
                        }
                        catch (Exception ex)
                        {
                            totalErrors = totalErrors + 1;
                            Logger.Error("Event bulk index all with attachment error for app id: " + e.AppId + " and item id: " + e.Id + ": " + ex.Message + ex.StackTrace);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Content stays empty for events without a file; the pipeline's
                            // attachment processor reads this field.
                            e.Content = "";
                            // for view logic
                            e.AppId = AppId;

                            // for index logic
                            e.ParentSiteID = SiteId;

                            e.Breadcrumb = BuildBreadcrumb(e);

                            e.Suggest = BuildSuggest(e);

                            e.Tags = BuildTags(e);

                            e._primarySearch = e.Title;
                            if (!string.IsNullOrWhiteSpace(e.Description))
                            {
                                e._secondarySearch = e.Description;
                            }

                            var regularFields = new List<string> { e.OneLineDesc, e.FileName };

                            // string.Join treats a null OneLineDesc or FileName as empty, so the
                            // result can start or end with a space.
                            e._regularSearch = string.Join(" ", regularFields);

                            bulkIndexer.Index<Event>(i => i
                                                        .Document(e)
                                                        .Id(e.Id)
                                                        .Index(IndexName)
                                                        .Pipeline("attachments")
                                                    );
                        }
                        catch (Exception ex)
                        {
                            totalErrors = totalErrors + 1;
                            Logger.Error("Event bulk index all error for app id: " + e.AppId + " and item id: " + e.Id + ": " + ex.Message + ex.StackTrace);
                        }
                    }
                }

                // Counts only exceptions caught in this loop; failures reported inside the bulk
                // response are recorded in errors, not subtracted. Example: 12 events with 2
                // caught errors give 10.
                var totalIndexed = events.Count() - totalErrors;

                var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;

                var errors = "";

                BulkResponse response = null;
                // With no bulk operations there is no request, and the response stays null; the
                // history is still written below.
                if (operationsCount > 0)
                {
                    response = await EsClient.BulkAsync(bulkIndexer);
                    errors = response.IsValid ? "" : response.DebugInformation;
                }

                var addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
                addHistory.execute();

                return response;
            }

            return null;
        }

        /// <summary>
        /// Deletes each listed event, then drops the whole index; the next BulkIndexAll recreates
        /// it through its IndexExists check.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListEvent(Repository, AppId);

            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }

            var events = command.Result();

            var bulkIndexer = new BulkDescriptor();

            foreach (var e in events)
            {
                bulkIndexer.Delete<Event>(i => i
                                            .Document(e)
                                            .Id(e.Id)
                                            .Index(IndexName)
                    );
            }

            var response = await EsClient.BulkAsync(bulkIndexer);

            var deleteIndex = await DeleteIndex(IndexName);

            return response;
        }

        /// <summary>
        /// Prepares the event in place before sending it, so the caller's object is changed even if
        /// indexing fails.
        /// </summary>
        public async Task<IndexResponse> IndexEvent(Event singleEvent)
        {
            try
            {
                SetFileUploadPathAndContent(singleEvent);

                // for view logic
                singleEvent.AppId = AppId;

                // for index logic
                singleEvent.ParentSiteID = SiteId;

                singleEvent.Breadcrumb = BuildBreadcrumb(singleEvent);
                singleEvent.Suggest = BuildSuggest(singleEvent);

                singleEvent.Tags = BuildTags(singleEvent);

                singleEvent._primarySearch = singleEvent.Title;
                if (!string.IsNullOrWhiteSpace(singleEvent.Description))
                {
                    singleEvent._secondarySearch = singleEvent.Description;
                }

                var regularFields = new List<string> { singleEvent.OneLineDesc, singleEvent.FileName };

                singleEvent._regularSearch = string.Join(" ", regularFields);
            }
            catch (Exception ex)
            {
                // Any preparation error, including a rethrown file error, is wrapped with the app
                // and item ids; the original stack trace appears only as text in the message.
                throw new Exception("Event individual index error for app id: " + singleEvent.AppId + " and item id: " + singleEvent.Id + ": " + ex.Message + ex.StackTrace);
            }

            return await EsClient.IndexAsync(singleEvent, i => i.Pipeline("attachments"));
        }

        public async Task<DeleteResponse> DeleteEvent(Event singleEvent)
        {
            // Checking existence first means a missing document gives null instead of a not-found
            // delete response.
            var response = await EsClient.DocumentExistsAsync<Event>(DocumentPath<Event>.Id(singleEvent.Id).Index(IndexName));

            if (response.Exists)
            {
                return await EsClient.DeleteAsync<Event>(DocumentPath<Event>.Id(singleEvent.Id).Index(IndexName));
            }

            return null;
        }
        /// <summary>
        /// Builds a single-shard index with no replicas, custom analyzers and an "event" alias, and
        /// reports success by checking that the index exists afterwards.
        /// </summary>
        protected bool CreateIndex(string name)
        {
            IndexSettings indexSettings = new IndexSettings();
            indexSettings.NumberOfReplicas = 0;
            indexSettings.NumberOfShards = 1;

            IndexState indexConfig = new IndexState();
            indexConfig.Settings = indexSettings;

            EsClient.Indices.Create(name, c => c
                    .InitializeUsing(indexConfig)
                    .Mappings(ms => ms
                        .Map<Event>(mp => mp
                            .AutoMap()
                        )
                    )
                    .Settings(s => s
                        .NumberOfReplicas(indexSettings.NumberOfReplicas)
                        .NumberOfShards(indexSettings.NumberOfShards)
                        .Similarity(ss => ss
                            .BM25("default", bm => bm
                                .B(0)
                                .K1(1.2)
                            )
                        )
                .Analysis(a => a
                    .Analyzers(aa => aa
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
                    .Map<Event>(mp => mp
                        .AutoMap()
                        .Properties(ps => ps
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
                    )
                )
                .Aliases(a => a
                    .Alias("event")
                )
            );

            return IndexExists(name);
        }
        protected async Task<DeleteIndexResponse> DeleteIndex(string name)
        {
            return await EsClient.Indices.DeleteAsync(name);
        }
        /// <summary>
        /// Builds site, application, optional category and optional subcategory links in that
        /// order, with one repository query per level.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(Event singleEvent)
        {
            var breadcrumb = new Breadcrumb { Path = new List<KeyValuePair<string, string>>() };

            var appCommand = new FindApplication(Repository, AppId);

            appCommand.execute();

            var app = appCommand.Result();

            var siteCommand = new FindSite(Repository, app.ParentSiteID);

            siteCommand.execute();

            var site = siteCommand.Result();

            breadcrumb.Path.Add(new KeyValuePair<string, string>(site.Title, string.Format("/Site/view.cfm?siteID={0}", site.Id)));

            // The app's Link becomes a format string. Example: Link "/x/y.cfm" and Id 5 give
            // "/x/y.cfm?appID=5".
            var appLink = app.Link + "?appID={0}";

            breadcrumb.Path.Add(new KeyValuePair<string, string>(app.Title, string.Format(appLink, app.Id)));

            // A category is added whenever an id is present, even if it is zero.
            if (singleEvent.CategoryID != null)
            {
                var categoryCommand = new FindEventCategory(Repository, AppId, singleEvent.CategoryID.GetValueOrDefault());

                categoryCommand.execute();

                var cat = categoryCommand.Result();

                breadcrumb.Path.Add(new KeyValuePair<string, string>(cat.Name, string.Format("/EventsCalendar/calendar_view.cfm?MenuID={0}&CategoryID={1}&view=mo", AppId, singleEvent.CategoryID)));
            }

            // A subcategory is added only when its id is present and non-zero; its link repeats
            // the category id.
            if (singleEvent.SubCategoryID != null && singleEvent.SubCategoryID != 0)
            {
                var subcategoryCommand = new FindEventSubCategory(Repository, AppId, singleEvent.SubCategoryID.GetValueOrDefault());

                subcategoryCommand.execute();

                var subcat = subcategoryCommand.Result();

                breadcrumb.Path.Add(new KeyValuePair<string, string>(subcat.Name, string.Format("/EventsCalendar/calendar_view.cfm?MenuID={0}&CategoryID={1}&SubCategoryID={2}&view=mo", AppId, singleEvent.CategoryID, singleEvent.SubCategoryID)));
            }

            return breadcrumb;
        }
        /// <summary>
        /// Suggestion inputs are the title, plus the description only when it isn't blank.
        /// </summary>
        protected CompletionField BuildSuggest(Event app)
        {
            var suggestFields = new List<string>
            {
                app.Title
            };

            if (!string.IsNullOrWhiteSpace(app.Description))
            {
                suggestFields.Add(app.Description);
            }

            return new CompletionField
            {
                Input = suggestFields.ToArray()
            };
        }
        /// <summary>
        /// Tags are stored as their TagID values in string form, one per tag row, in the order the
        /// repository returns them.
        /// </summary>
        protected string[] BuildTags(Event e)
        {
            var tags = new List<string>();

            var command = new ListTags(Repository, AppId, e.Id);

            command.execute();

            var eventTags = command.Result();

            foreach (var t in eventTags)
            {
                tags.Add(t.TagID.ToString());
            }

            return tags.ToArray();
        }
        protected void CreatePipeline()
        {
            // The attachment processor decodes the Base64 in Content into the Attachment object,
            // and the remove processor then drops Content so the raw file isn't stored.
            EsClient.Ingest.PutPipeline("attachments", p => p
                .Description("Document attachment pipeline")
                .Processors(pr => pr
                    .Attachment<Event>(a => a
                        .Field(f => f.Content)
                        .TargetField(f => f.Attachment)
                    )
                    .Remove<Event>(r => r
                        .Field(f => f.Field(x => x.Content))
                    )
                )
            );
        }

        /// <summary>
        /// Sets FileUploadPath and, only when every check passes, fills Content with the file's
        /// Base64 bytes; every other outcome leaves Content empty.
        /// </summary>
        protected void SetFileUploadPathAndContent(Event e)
        {
            e.Content = "";

            if (e.FileName != null)
            {
                try
                {
                    var drivePathSetting = AppSettingService.FindAppSetting("Drive");
                    var directPathSetting = AppSettingService.FindAppSetting("DirectFilePath");
                    var maxFileSizeSetting = AppSettingService.FindAppSetting("ELASTIC_SEARCH_MAX_FILE_SIZE");
                    var validExtensionsSetting = AppSettingService.FindAppSetting("ELASTIC_SEARCH_VALID_EXTENSIONS");

                    var mappedPath = drivePathSetting.Value == directPathSetting.Value ? drivePathSetting.Value : directPathSetting.Value;
                    // The folder name has the app id appended directly, e.g. AppId 42 gives
                    // EventsCalendar\files42.
                    var folderPath = @"EventsCalendar\files" + AppId;

                    var directoryPath = Path.Combine(mappedPath, folderPath);

                    e.FileUploadPath = Path.Combine(directoryPath, e.FileName);

                    // A missing file or directory is not an error: the path is still recorded and
                    // the event is indexed without content.
                    if (Directory.Exists(directoryPath) && File.Exists(e.FileUploadPath))
                    {
                        var fullPath = Path.GetFullPath(e.FileUploadPath);
                        var fileInfo = new FileInfo(fullPath);

                        // If the size setting doesn't parse as a number, no size limit is applied.
                        if (long.TryParse(maxFileSizeSetting.Value, out long maxFileSize) && fileInfo.Length > maxFileSize)
                        {
                            Logger.Information($"Skipping attachment for item: [{e.Id}] in app: [{AppId}]. File size exceeds maximum allowed setting of: {UtilityHelper.ConvertBytesToMB(maxFileSize)}MB");
                            return;
                        }

                        // Comparison is case-insensitive. Example: "Report.PDF" gives "pdf", which
                        // matches a setting of "pdf, docx". A file with no extension gives "".
                        var extension = fileInfo.Extension.TrimStart('.').ToLower();
                        var allowedExtensions = new HashSet<string>(validExtensionsSetting.Value.Split(',').Select(i => i.Trim().ToLower()));

                        if (!allowedExtensions.Contains(extension))
                        {
                            Logger.Information($"Skipping attachment for item: [{e.Id}] in app: [{AppId}] because it has an invalid file extension. Allowed extensions are: [{validExtensionsSetting.Value}]");
                            return;
                        }

                        // The whole file is read into memory and encoded; Base64 makes the
                        // document about a third larger than the file.
                        e.Content = Convert.ToBase64String(File.ReadAllBytes(fullPath));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"An error occurred while processing the file upload for item: [{e.Id}] in app: [{AppId}]. Error: {ex.Message}");
                    // The error is logged here and rethrown; IndexEvent wraps it, and BulkIndexAll
                    // counts it as an error for that event.
                    throw;
                }
            }
        }
    }
}
