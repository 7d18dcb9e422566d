/*
 * Keeps an Elasticsearch index of one app's forum items in step with the database records that the
 * repository commands return. The constructor connects to a local node, creates the index if it is
 * missing and installs the "attachments" ingest pipeline. BulkIndexAll lists the app's forums and
 * skips the run when the count and ETag hash match the last history record, unless the task forces
 * it. Items with a file go one by one through IndexForum, which puts the file into Content as
 * Base64 for the pipeline to extract. All other items are batched into one bulk request, and each
 * run ends by writing a history row. BulkDeleteAll removes the documents and then the index
 * itself.
 */
using Autofac.Extras.DynamicProxy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using BribeRix.Database;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Forums;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Tags;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using Serilog;
using Environment = System.Environment;
using Index = Nest.Index;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Applies the InvocationLogger interceptor to this class's calls when Autofac resolves it with
    /// interception enabled.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class ForumIndexingService : BaseIndexingService, IBulkIndexingService, IForumIndexingService
    {
        /// <summary>
        /// Written into each document's ParentSiteID; the breadcrumb instead takes its site from
        /// the application record.
        /// </summary>
        protected int SiteId;
        /// <summary>
        /// Selects which forums, tags and application are loaded, and is also stamped onto each
        /// indexed document.
        /// </summary>
        protected int AppId;
        protected UtilityHelper UtilityHelper;
        protected IAppSettingService AppSettingService;

        /// <summary>
        /// IndexName must be assigned before the connection settings are built, because the default
        /// mapping reads it. EsClient must exist before the index check and the pipeline call that
        /// follow.
        /// </summary>
        public ForumIndexingService(IRepository repository, ILogger logger, IAppSettingService appSettingService, string indexName, int siteId, int appId)
        {
            
            Repository = repository;
            Logger = logger;
            AppSettingService = appSettingService;
            IndexName = indexName;
            AppId = appId;
            SiteId = siteId;
            UtilityHelper = new UtilityHelper();

            var uri = new Uri("http://localhost:9200");
            // The default mapping sends Forum documents to IndexName, so IndexAsync in IndexForum
            // needs no explicit index.
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(uri), JsonNetSerializer.Default).DefaultMappingFor<Forum>(m => m.IndexName(IndexName));

            EsClient = new ElasticClient(settings);


            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }

            // Runs on every construction; putting a pipeline with an existing id replaces the
            // stored definition.
            CreatePipeline();
        }

        /// <summary>
        /// Returns false both when the list command fails and when the app has no forums.
        /// </summary>
        public bool HasItems()
        {
            var command = new ListForum(Repository, AppId);
            if (!command.execute())
            {
                return false;
            }
            var forums = command.Result();
            return forums.Count() > 0;
        }

        /// <summary>
        /// Returns null when the run is skipped, and also when no item went into the bulk request.
        /// </summary>
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListForum(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }
            var forums = command.Result();
            var totalErrors = 0;
            var hash = ETag(forums);
            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);
            historyCommand.execute();
            var history = historyCommand.Result();

            // Example: the last history shows 40 items with hash H, and the database again holds
            // 40 forums hashing to H, with Force false. The method returns early and writes no
            // history row.
            if (history.ItemCount == forums.Count() && history.ETag == hash && !task.Force)
            {
                return null;
            }

            // Checked again because BulkDeleteAll may have dropped the index after construction.
            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }

            var bulkIndexer = new BulkDescriptor();
            foreach (var forum in forums)
            {
                // Items with a file are sent individually and awaited in turn, because their
                // content must first be read from disk. They never enter the bulk request.
                if (forum.FileName != null)
                {
                    try
                    {
                        var single = await IndexForum(forum);
                        if (!single.IsValid) throw new Exception(single.DebugInformation);
                    }
                    catch (Exception excn)
                    {
                        totalErrors++;
                        Logger.Error($"Discussion Board (Forum) bulk index all with attachment error for app id: {forum.AppId} and item id: {forum.Id}: {excn.Message}{excn.StackTrace}");
                        continue;
                    }
                    continue;
                }

                try
                {
                    // Cleared so the pipeline receives no file data left on the object.
                    forum.Content = "";
                    forum.AppId = AppId;
                    forum.ParentSiteID = SiteId;
                    forum.Breadcrumb = BuildBreadcrumb(forum);
                    forum.Suggest = BuildSuggest(forum);
                    forum.Tags = BuildTags(forum);
                    forum._primarySearch = forum.Title;
                    // When the description is blank, _secondarySearch keeps whatever the object
                    // already held.
                    if (!string.IsNullOrWhiteSpace(forum.Description))
                    {
                        forum._secondarySearch = forum.Description;
                    }
                    bulkIndexer.Index<Forum>(i => i
                        .Document(forum)
                        .Id(forum.Id)
                        .Index(IndexName)
                        .Pipeline("attachments")
                    );
                }
                catch (Exception excn)
                {
                    totalErrors++;
                    Logger.Error($"Discussion Board (Forum) bulk index all error for app id: {forum.AppId} and item id: {forum.Id}: {excn.Message}{excn.StackTrace}");
                    continue;
                }
                
            }

            // Counts file items indexed singly as well as bulk items. Example: 50 forums with 3
            // caught errors gives 47, even if Elasticsearch later rejects some bulk entries. Those
            // rejections appear only in the errors text.
            var totalIndexed = forums.Count() - totalErrors;
            var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;
            string errors = "";
            BulkResponse response = null;
            // An empty bulk request is not sent, so response stays null.
            if (operationsCount > 0)
            {
                response = await EsClient.BulkAsync(bulkIndexer);
                errors = !response.IsValid ? response.DebugInformation : "";
            }

            // This row supplies the count and hash that the next run compares against at the skip
            // check.
            var addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
            addHistory.execute();
            return response;
        }

        /// <summary>
        /// Deletes each listed forum's document, then the whole index. The index-deletion response
        /// is not returned. The next BulkIndexAll recreates the index through its existence check.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListForum(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }
            var forums = command.Result();

            var bulkIndexer = new BulkDescriptor();
            foreach (var forum in forums)
            {
                bulkIndexer.Delete<Forum>(i => i
                    .Document(forum)
                    .Id(forum.Id)
                    .Index(IndexName)
                );
            }

            var response = await EsClient.BulkAsync(bulkIndexer);
            var deleteIndex = await DeleteIndex(IndexName);
            return response;
        }

        /// <summary>
        /// Only the preparation steps sit inside the try, so their errors are rethrown with the app
        /// and item id. A failure in IndexAsync itself propagates as it is.
        /// </summary>
        public async Task<IndexResponse> IndexForum(Forum forum)
        {
            try
            {
                SetFileUploadPathAndContent(forum);
                
                forum.AppId = AppId;
                forum.ParentSiteID = SiteId;
                forum.Breadcrumb = BuildBreadcrumb(forum);
                forum.Suggest = BuildSuggest(forum);
                forum.Tags = BuildTags(forum);
                forum._primarySearch = forum.Title;
                
                if (!string.IsNullOrWhiteSpace(forum.Description))
                {
                    forum._secondarySearch = forum.Description;
                }
            }
            catch (Exception excn)
            {
                throw new Exception($"Discussion Board (Forum) individual index error for app id: {forum.AppId} and item id: {forum.Id}: {excn.Message}{excn.StackTrace}");
            }

            // The document id comes from NEST's inference on the Forum type, and the index comes
            // from the default mapping.
            return await EsClient.IndexAsync(forum, i => i.Pipeline("attachments"));
        }

        /// <summary>
        /// Checks that the document exists first and returns null when it does not, so callers must
        /// allow for a null result.
        /// </summary>
        public async Task<DeleteResponse> DeleteForum(Forum forum)
        {
            var response = await EsClient.DocumentExistsAsync<Forum>(DocumentPath<Forum>.Id(forum.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync<Forum>(DocumentPath<Forum>.Id(forum.Id).Index(IndexName));
            }
            
            return null;
        }

        /// <summary>
        /// Creates an index with one shard and no replicas, and returns whether the index exists
        /// afterwards rather than the create response.
        /// </summary>
        protected bool CreateIndex(string name)
        {
            var indexSettings = new IndexSettings {NumberOfReplicas = 0, NumberOfShards = 1};
            var indexConfig = new IndexState {Settings = indexSettings};
            EsClient.Indices.Create(name, c => c
                .InitializeUsing(indexConfig)
                .Mappings(ms => ms
                    .Map<Forum>(m => m
                        .AutoMap()
                        .Properties(ps => ps
                            .Completion(cn => cn
                                .Name(p => p.Suggest)
                            )
                        )
                    )
                )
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
                    .Map<Forum>(mp => mp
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
                .Aliases(a => a.Alias("forum"))
            );
            
            return IndexExists(name);
        }

        protected async Task<DeleteIndexResponse> DeleteIndex(string name)
        {
            return await EsClient.Indices.DeleteAsync(Indices.Index(name));
        }

        /// <summary>
        /// Builds three links, site then app then category. Each forum costs three repository
        /// lookups.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(Forum forum)
        {
            var breadcrumb = new Breadcrumb
            {
                Path = new List<KeyValuePair<string, string>>()
            };

            var appCommand = new FindApplication(Repository, AppId);
            appCommand.execute();
            var app = appCommand.Result();
            // The site comes from the application's ParentSiteID, not from the SiteId field.
            var siteCommand = new FindSite(Repository, app.ParentSiteID);
            siteCommand.execute();
            var site = siteCommand.Result();
            breadcrumb.Path.Add(new KeyValuePair<string, string>(site.Title, $"/Site/view.cfm?siteID={site.Id}"));
            // Example: a Link of "X" and an app Id of 12 give "X?appID=12".
            var link = app.Link + "?appID={0}";
            breadcrumb.Path.Add(new KeyValuePair<string, string>(app.Title, string.Format(link, app.Id)));
            var catCommand = new FindForumCategory(Repository, AppId, forum.CategoryID);
            catCommand.execute();
            var cat = catCommand.Result();
            breadcrumb.Path.Add(new KeyValuePair<string, string>(cat.Name, $"/Forum/view_items.cfm?MenuID={AppId}&CategoryID={forum.CategoryID}"));

            return breadcrumb;
        }

        /// <summary>
        /// Completion inputs are the title, plus the description when it is not blank.
        /// </summary>
        protected CompletionField BuildSuggest(Forum app)
        {
            var input = new List<string> {app.Title};
            if (!string.IsNullOrWhiteSpace(app.Description))
            {
                input.Add(app.Description);
            }

            return new CompletionField
            {
                Input = input.ToArray()
            };
        }

        /// <summary>
        /// Stores tag IDs as strings, not tag names. Returns an empty array when the item has no
        /// tags.
        /// </summary>
        protected string[] BuildTags(Forum forum)
        {
            var tags = new List<string>();
            var command = new ListTags(Repository, AppId, forum.Id);
            command.execute();
            var items = command.Result();
            foreach (var item in items)
            {
                tags.Add(item.TagID.ToString());
            }

            return tags.ToArray();
        }

        /// <summary>
        /// The attachment processor decodes the Base64 in Content and writes the extracted data
        /// into Attachment. The remove processor then drops Content, so the raw file is not kept in
        /// the stored source. Both the bulk path and IndexForum name this pipeline.
        /// </summary>
        protected void CreatePipeline()
        {
            EsClient.Ingest.PutPipeline("attachments", p => p
                .Description("Document attachment pipeline")
                .Processors(pr => pr
                    .Attachment<Forum>(a => a
                        .Field(f => f.Content)
                        .TargetField(f => f.Attachment)
                    )
                    .Remove<Forum>(r => r
                        .Field(f => f.Field(x => x.Content))
                    )
                )
            );
        }
        
        /// <summary>
        /// Content stays empty unless the file exists, passes the size limit and has an allowed
        /// extension. FileUploadPath is set even when the file is missing or skipped.
        /// </summary>
        protected void SetFileUploadPathAndContent(Forum forum)
        {
            forum.Content = "";

            if (forum.FileName != null)
            {
                var driveSetting = AppSettingService.FindAppSetting("Drive");
                var directPathSetting = AppSettingService.FindAppSetting("DirectFilePath");
                var maxFileSizeSetting = AppSettingService.FindAppSetting("ELASTIC_SEARCH_MAX_FILE_SIZE");
                var validExtensionSetting = AppSettingService.FindAppSetting("ELASTIC_SEARCH_VALID_EXTENSIONS");
                
                try
                {
                    // Both branches give the same string as the DirectFilePath setting, so the
                    // file path is always rooted there.
                    var drive = driveSetting.Value == directPathSetting.Value ? driveSetting.Value : directPathSetting.Value;
                    // Example: with AppId 7, FileName "a.pdf" and a root of "D:\data", the path
                    // becomes "D:\data\Forum\files7\a.pdf".
                    var filepath = "Forum\\files" + AppId.ToString();
                    var path = Path.Combine(drive, filepath);
                    forum.FileUploadPath = Path.Combine(path, forum.FileName);

                    if (Directory.Exists(path) && File.Exists(forum.FileUploadPath))
                    {
                        var fullPath = Path.GetFullPath(forum.FileUploadPath);
                        var fileInfo = new FileInfo(fullPath);

                        // If the setting does not parse as a number, no size limit applies.
                        // Example: a limit of 10485760 bytes and a 12000000-byte file means the
                        // file is skipped.
                        if (long.TryParse(maxFileSizeSetting.Value, out var maxFileSizeBytes) && fileInfo.Length > maxFileSizeBytes)
                        {
                            Logger.Information($"Skipping attachment for item: [{forum.Id}] in app: [{AppId}]. File size exceeds maximum allowed setting of: {UtilityHelper.ConvertBytesToMB(maxFileSizeBytes)}MB");
                            return;
                        }
                        
                        var fileExtension = fileInfo.Extension.TrimStart('.').ToLower();
                        // Extensions are trimmed and lowercased on both sides, without the dot.
                        // Example: a setting of "pdf, DOCX" accepts a file named "X.Docx".
                        var allowedExtensions = new HashSet<string>(validExtensionSetting.Value.Split(',').Select(e => e.Trim().ToLower()));

                        if (!allowedExtensions.Contains(fileExtension))
                        {
                            Logger.Information($"Skipping attachment for item: [{forum.Id}] in app: [{AppId}] because it has an invalid file extension. Allowed extensions are: [{validExtensionSetting.Value}]");
                            return;
                        }

                        forum.Content = Convert.ToBase64String(File.ReadAllBytes(fullPath));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"An error occurred while processing the file upload for item: [{forum.Id}] in app: [{AppId}]. Error: {ex.Message}");
                    throw;
                }
            }
        }
        
    }
}
