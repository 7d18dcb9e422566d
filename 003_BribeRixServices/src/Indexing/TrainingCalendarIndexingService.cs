/*
 * Keeps an Elasticsearch index of one app's training calendar records in step with the database.
 * The constructor connects to a local node, creates the index with its analyzers and mappings when
 * it is missing, and registers the attachments ingest pipeline that every index request names;
 * that pipeline turns base64 Content into the Attachment field and drops Content. BulkIndexAll
 * lists the records and skips work when the count and ETag match the last history entry unless
 * forced. Otherwise it indexes records with a file one by one and the rest in one bulk request,
 * then writes a history entry. BulkDeleteAll removes each listed document and then the whole
 * index.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.TrainingCalendars;
using BribeRix.Database.Command.Tags;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Autofac DynamicProxy routes calls to this class through InvocationLogger when its
    /// registration enables interception.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class TrainingCalendarIndexingService : BaseIndexingService, IBulkIndexingService, ITrainingCalendarIndexingService
    {
        #region Constructors

        /// <summary>
        /// Written onto every indexed document as ParentSiteID; breadcrumbs take the site from the
        /// application record instead.
        /// </summary>
        protected int SiteId;

        /// <summary>
        /// Scopes the record list, history, tag lookups and file directory, and is stamped onto
        /// each document as AppId.
        /// </summary>
        protected int AppId;

        /// <summary>
        /// Used here only to show the file size limit in megabytes in a log message.
        /// </summary>
        protected UtilityHelper UtilityHelper;

        /// <summary>
        /// Supplies the file directory, size limit and allowed extensions that are read when a
        /// record has a file.
        /// </summary>
        protected IAppSettingService AppSettingService;

        // constructor
        public TrainingCalendarIndexingService(IRepository repository, Serilog.ILogger logger, IAppSettingService appSettingService, string indexName, int siteId, int appId)
        {
            Repository = repository;
            Logger = logger;
            AppSettingService = appSettingService;
            IndexName = indexName;
            AppId = appId;
            SiteId = siteId;
            UtilityHelper = new UtilityHelper();

            // Json.NET serializes the documents, and the default mapping sends TrainingCalendar
            // requests that name no index, such as the single IndexAsync, to IndexName.
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(new Uri("http://localhost:9200")), JsonNetSerializer.Default).DefaultMappingFor<TrainingCalendar>(m => m.IndexName(IndexName));

            EsClient = new ElasticClient(settings);

            // Creating the index only when it is missing leaves an existing index and its mappings
            // untouched.
            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }

            // Runs on every construction, before any indexing, because both bulk and single index
            // requests name the attachments pipeline; putting a pipeline with an existing id
            // replaces it.
            CreatePipeline();
        }

        #endregion

        #region IBulkIndexingService interface

        /// <summary>
        /// A failed list command returns false, so callers cannot tell a failure from an app with
        /// no records.
        /// </summary>
        public bool HasItems()
        {
            ListTrainingCalendar command = new ListTrainingCalendar(
                Repository, AppId);

            if (!command.execute())
            {
                return false;
            }

            var trainingCalendars = command.Result();

            return trainingCalendars.Count() > 0;
        }

        /// <summary>
        /// Bulk index all Training Calendar items at once using the Elasticsearch Bulk API
        /// This will be called by the ScheduledTask service
        /// </summary>
        /// <param name="task">Bulk Index Task sent over from Cold Fusion</param>
        /// <returns></returns>
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListTrainingCalendar(
                Repository, AppId);

            // Unlike HasItems, a failed list here throws rather than reporting that there is no
            // work.
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }

            var classes = command.Result();

            int totalErrors = 0;

            // used for skipping unnecessary reindexing
            string hash = ETag(classes);

            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(
                Repository, AppId);

            historyCommand.execute();

            var history = historyCommand.Result();

            // Reindexes when the count or hash differs from the last run, or when forced. For
            // example, 40 items last time and 41 now reindexes, while 40 items with the same hash
            // and no Force return null without touching Elasticsearch.
            if ((history.ItemCount != classes.Count() || history.ETag != hash) || task.Force == true)
            {
                // The index may be gone after BulkDeleteAll, which deletes it.
                if (!IndexExists(IndexName))
                {
                    CreateIndex(IndexName);
                }
                var bulkIndexer = new BulkDescriptor();
                foreach (var app in classes)
                {
                    // index/update attachments in this way
                    if (app.FileName != null)
                    {
                        // Records with a file go through IndexTrainingCalendar so the file is read
                        // and sent as base64; each is indexed at once by its own request and is
                        // not added to the bulk descriptor.
                        try
                        {
                            var single = await IndexTrainingCalendar(app);
                            // An invalid response becomes an exception so it is counted in
                            // totalErrors and logged with the item ids.
                            if (!single.IsValid) throw new Exception(single.DebugInformation);
                        }
                        catch (Exception ex)
                        {
                            totalErrors = totalErrors + 1;
                            Logger.Error("Training bulk index all with attachment error for app id: " + app.AppId.ToString() + " and item id: " + app.Id.ToString() + ": " + ex.Message + ex.StackTrace);
                        }
                    }
                    else
                    {
                        try
                        {
                            // No file is read for these records, so any Content already on the
                            // model is cleared before the pipeline sees it.
                            app.Content = "";

                            // Add additional properties that aren't part of the model here
                            app.AppId = AppId;
                            app.ParentSiteID = SiteId;
                            app.Breadcrumb = BuildBreadcrumb(app);
                            app.Suggest = BuildSuggest(app);
                            app.Tags = BuildTags(app);

                            // _primarySearch always holds Title; _secondarySearch is set only when
                            // Description has text, and otherwise keeps whatever the model already
                            // held.
                            app._primarySearch = app.Title;
                            if (!string.IsNullOrWhiteSpace(app.Description))
                            {
                                app._secondarySearch = app.Description;
                            }

                            string[] regularFields = {
                                app.Comments,
                                app.DocDesc,
                                app.FileName,
                                app.Instructor,
                                app.Location,
                                app.LinkDesc,
                                app.RegistrantComments,
                                app.TextFieldFive,
                                app.TextFieldFour,
                                app.TextFieldThree,
                                app.TextFieldTwo,
                                app.TextFieldOne
                            };
                            // string.Join writes null fields as empty strings, so absent fields
                            // leave only extra spaces; the same field list is built in
                            // IndexTrainingCalendar, and the two must be kept in step.
                            app._regularSearch = string.Join(" ", regularFields);

                            // skip files

                            bulkIndexer.Index<TrainingCalendar>(i => i.Document(app).Id(app.Id).Index(IndexName).Pipeline("attachments"));
                        }
                        catch (Exception ex)
                        {
                            totalErrors = totalErrors + 1;
                            Logger.Error("Training bulk index error for app id: " + app.AppId.ToString() + " and item id: " + app.Id.ToString() + ": " + ex.Message + ex.StackTrace);
                        }
                    }
                }

                // Counts records that did not throw, including file records indexed singly;
                // failures Elasticsearch reports inside the bulk response are not subtracted and
                // appear only in errors. For example, 50 records with 2 thrown errors give 48.
                int totalIndexed = classes.Count() - totalErrors;
                // When every record had a file or failed, no operations are queued and the bulk
                // call is skipped, leaving response null.
                int operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;
                string errors = "";
                BulkResponse response = null;

                if (operationsCount > 0)
                {
                    response = await EsClient.BulkAsync(bulkIndexer);
                    errors = response.IsValid ? "" : response.DebugInformation;
                }

                // The history entry is written even when no bulk request was sent, and its hash
                // and count are what the next run compares against.
                var addHistory = new AddBulkIndexTaskHistory(
                    Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);

                addHistory.execute();

                // A null return means either that nothing was sent in bulk or that the run was
                // skipped as unchanged.
                return response;
            }

            return null;
        }

        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListTrainingCalendar(
                Repository, AppId);

            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }

            var events = command.Result();

            var bulkIndexer = new BulkDescriptor();

            // Only documents for records still in the database are deleted by id; any others go
            // when the index itself is deleted.
            foreach (var e in events)
            {
                bulkIndexer.Delete<TrainingCalendar>(i => i.Document(e).Id(e.Id).Index(IndexName));
            }

            var response = await EsClient.BulkAsync(bulkIndexer);
            // The index is deleted after the bulk delete; a later bulk index creates it again.
            var deleteIndex = await DeleteIndex(IndexName);

            return response;
        }
        #endregion

        #region ITrainingCalendarIndexingService interface
        /// <summary>
        /// Indexe Training Calendar individually, such after a record is updated/created and we want to reindex the Elasticsearch Index
        /// This will be called by the CF Service class
        /// </summary>
        /// <param name="app">Will be a newly created or updated Training Calendar model</param>
        /// <returns></returns>
        public async Task<IndexResponse> IndexTrainingCalendar(TrainingCalendar app)
        {
            // The file is read first so Content holds base64 before the request passes through the
            // attachments pipeline.
            try
            {
                SetFileUploadPathAndContent(app);

                // Add additional properties that aren't part of the model here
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
                    app.Comments,
                    app.DocDesc,
                    app.FileName,
                    app.Instructor,
                    app.Location,
                    app.LinkDesc,
                    app.RegistrantComments,
                    app.TextFieldFive,
                    app.TextFieldFour,
                    app.TextFieldThree,
                    app.TextFieldTwo,
                    app.TextFieldOne
             };
                app._regularSearch = string.Join(" ", regularFields);

            }
            catch (Exception ex)
            {
                // Wraps any failure with the item ids; in BulkIndexAll this is caught and counted
                // as one error.
                throw new Exception("Training individual indexing error for app id: " + app.AppId.ToString() + " and item id: " + app.Id.ToString() + ": " + ex.Message + ex.StackTrace);
            }

            // No index is named, so the default mapping for TrainingCalendar sends the document to
            // IndexName; NEST infers the document id from the Id property.
            return await EsClient.IndexAsync(
                app, i => i.Pipeline("attachments")
            );
        }

        /// <summary>
        /// Delete the individual Training Calendar, such after a record is deleted and we want to reindex the Elasticsearch Index individually
        /// This will be called by the CF Service class
        /// </summary>
        /// <param name="app">Will be a newly created or updated Training Calendar model</param>
        /// <returns></returns>
        public async Task<DeleteResponse> DeleteTrainingCalendar(TrainingCalendar app)
        {
            // Checks existence first, so a record that was never indexed yields null rather than a
            // not-found delete response.
            var response = await EsClient.DocumentExistsAsync<TrainingCalendar>(DocumentPath<TrainingCalendar>.Id(app.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync(DocumentPath<TrainingCalendar>.Id(app.Id).Index(IndexName));
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region Private implementation

        protected bool CreateIndex(string name)
        {
            var indexSettings = new IndexSettings();

            indexSettings.NumberOfReplicas = 0;
            indexSettings.NumberOfShards = 1;

            var indexConfig = new IndexState
            {
                Settings = indexSettings
            };

            // BM25 with b set to 0 turns off field-length normalisation, so a match in a short
            // title scores like one in a long text, and naming the similarity default applies it
            // to every field. The path hierarchy tokenizer splits on backslashes into cumulative
            // prefixes: C:\Docs\a.pdf gives C:, C:\Docs and C:\Docs\a.pdf, so a path can match a
            // search for any parent folder. The trainingcalendar alias lets searches against it
            // reach this index along with any other index carrying that alias.
            EsClient.Indices.Create(name, c => c
                .InitializeUsing(indexConfig)
                .Mappings(m => m
                .Map<TrainingCalendar>(mp => mp
                    .AutoMap()
                    .Properties(ps => ps
                        .Completion(cn => cn.Name(p => p.Suggest))
                        )
                    )
                )
                .Settings(s => s
                .NumberOfReplicas(indexSettings.NumberOfReplicas)
                .NumberOfShards(indexSettings.NumberOfShards)
                .Similarity(sd => sd
                    .BM25("default", b => b.B(0.0).K1(1.2))
                )
                .Analysis(a => a
                    .Analyzers(ad => ad
                        .Custom("windows_path_hierarchy_analyzer", ca => ca.Tokenizer("windows_path_hierarchy_tokenizer"))
                        .Standard("lowercase_stop", st => st.StopWords("_english_"))
                    )
                    .Tokenizers(t => t.PathHierarchy("windows_path_hierarchy_tokenizer", ph => ph.Delimiter('\\')))
                )
                )

                .Mappings(m => m
                .Map<TrainingCalendar>(mp => mp
                    .AutoMap()
                    .Properties(ps => ps
                        .Text(s => s.Name(n => n.FileUploadPath).Analyzer("windows_path_hierarchy_analyzer"))
                        .Text(t => t.Name(n => n._primarySearch).Analyzer("lowercase_stop"))
                        .Text(t => t.Name(n => n._secondarySearch).Analyzer("lowercase_stop"))
                        .Text(t => t.Name(n => n._regularSearch).Analyzer("lowercase_stop"))
                        .Object<Nest.Attachment>(a => a.Name(n => n.Attachment).AutoMap())
                        )
                    )
                )

                .Aliases(a => a.Alias("trainingcalendar"))
            );

            // Success is judged by checking that the index exists afterwards, not by reading the
            // create response.
            return IndexExists(name);
        }

        protected async Task<DeleteIndexResponse> DeleteIndex(string name)
        {
            return await EsClient.Indices.DeleteAsync(Indices.Index(name));
        }

        protected Breadcrumb BuildBreadcrumb(TrainingCalendar trainingCalendar)
        {
            // Builds up to three path entries: the parent site, the application, and the category
            // when CategoryID is not 0.
            var breadcrumb = new Breadcrumb()
            {
                Path = new List<KeyValuePair<String, String>>()
            };

            // get parent site from application
            var applicationCommand = new FindApplication(
                Repository, AppId);

            // The application and site lookups run again for every document, including each record
            // in a bulk run.
            applicationCommand.execute();

            var application = applicationCommand.Result();

            // Add parent site breadcrumb entry
            var siteCommand = new FindSite(
                Repository, application.ParentSiteID);

            siteCommand.execute();

            var parentSite = siteCommand.Result();

            // The site comes from the application's ParentSiteID, not from the SiteId field.
            breadcrumb.Path.Add(new KeyValuePair<String, String>(
               parentSite.Title, String.Format("/Site/view.cfm?siteID={0}", parentSite.Id)));

            // add directory breadcrumb
            var appLink = application.Link + "?appID={0}";
            // The application's own Link gets the appID query appended; for example, a Link of
            // /Training/index.cfm with Id 7 gives /Training/index.cfm?appID=7.
            breadcrumb.Path.Add(new KeyValuePair<String, String>(
               application.Title, String.Format(appLink, application.Id)));

            // add category if needed
            if (trainingCalendar.CategoryID != 0)
            {
                // For example, AppId 7 and CategoryID 3 give
                // /Training/view.cfm?appID=7&CategoryID=3, labelled with the record's Category
                // text.
                breadcrumb.Path.Add(new KeyValuePair<String, String>(
                   trainingCalendar.Category, String.Format("/Training/view.cfm?appID={0}&CategoryID={1}", AppId, trainingCalendar.CategoryID)));
            }

            return breadcrumb;
        }

        protected CompletionField BuildSuggest(TrainingCalendar app)
        {
            // Title is always an input and Description only when it has text, so a record titled
            // Safety 101 with a blank description suggests only Safety 101.
            var inputs = new List<string>();

            inputs.Add(app.Title);

            if (!string.IsNullOrWhiteSpace(app.Description))
            {
                inputs.Add(app.Description);
            }

            return new CompletionField {
                Input = inputs.ToArray() 
            };
        }

        protected string[] BuildTags(TrainingCalendar app)
        {
            var list = new List<string>();

            // Stores each TagID as a string rather than a tag name, so an item with no tags gets
            // an empty array.
            var command = new ListTags(
                Repository, AppId, app.Id);

            command.execute();

            var tags = command.Result();

            foreach (var item in tags)
            {
                list.Add(item.TagID.ToString());
            }

            return list.ToArray();
        }

        protected void CreatePipeline()
        {
            // The attachment processor decodes base64 Content and stores the extracted text and
            // metadata in Attachment, then the remove processor drops Content so the raw file is
            // not kept in the stored document.
            EsClient.Ingest.PutPipeline("attachments", p => p
                .Description("Document attachment pipeline")
                .Processors(pr => pr
                    .Attachment<TrainingCalendar>(a => a
                        .Field(f => f.Content)
                        .TargetField(f => f.Attachment))
                     .Remove<TrainingCalendar>(r => r
                         .Field(f => f.Field(x => x.Content)))

                )
            );
        }

        protected void SetFileUploadPathAndContent(TrainingCalendar cal)
        {
            // Cleared first so that a missing, oversized or disallowed file leaves the document
            // with no attachment text.
            cal.Content = "";

            // set FileUploadPath and base64 content if we have a file
            if (cal.FileName != null)
            {
                // The four settings are read only when the record names a file.
                var drive = AppSettingService.FindAppSetting("Drive");
                var directFilePath = AppSettingService.FindAppSetting("DirectFilePath");
                var _maxFileSize = AppSettingService.FindAppSetting("ELASTIC_SEARCH_MAX_FILE_SIZE");
                var _validFileExtensions = AppSettingService.FindAppSetting("ELASTIC_SEARCH_VALID_EXTENSIONS");

                try
                {
                    var combinedPath = drive.Value == directFilePath.Value ? drive.Value : directFilePath.Value;
                    // For example, AppId 12 gives Training\files12 with no separator before the
                    // id, so a file a.pdf ends up under Training\files12\a.pdf inside the base
                    // directory.
                    var specificPath = "Training\\files" + AppId.ToString();
                    // remote dir: appSetting "DirectFilePath"\Training\files{appId}
                    var dir = Path.Combine(combinedPath, specificPath);

                    // FileUploadPath is set even if the file turns out to be missing, so the
                    // document still records where the file was expected.
                    cal.FileUploadPath = Path.Combine(dir, cal.FileName);

                    // A missing directory or file is not an error; Content simply stays empty.
                    if (Directory.Exists(dir) && File.Exists(cal.FileUploadPath))
                    {
                        // Get full path
                        var fileFullPath = System.IO.Path.GetFullPath(cal.FileUploadPath);

                        // Get file info
                        var fileInfo = new FileInfo(fileFullPath);

                        // Check file size
                        if (long.TryParse(_maxFileSize.Value, out long maxFileSizeBytes) && fileInfo.Length > maxFileSizeBytes)
                        {
                            // Reached only when the size setting parses as a number of bytes and
                            // the file is larger; a setting that does not parse skips the size
                            // check.
                            Logger.Information($"Skipping attachment for item: [{cal.Id}] in app: [{AppId}]. File size exceeds maximum allowed setting of: {UtilityHelper.ConvertBytesToMB(maxFileSizeBytes)}MB");
                            return;
                        }

                        // Validate file extension
                        string fileExtension = fileInfo.Extension.TrimStart('.')
                            .ToLower();

                        // Extensions compare case-insensitively and ignore spaces: a setting of
                        // PDF, docx allows a file named Notes.PDF, whose extension becomes pdf.
                        var allowedExtensions = new HashSet<string>(
                            _validFileExtensions.Value.Split(',')
                                                 .Select(e => e.Trim().ToLower())
                        );

                        if (!allowedExtensions.Contains(fileExtension))
                        {
                            Logger.Information($"Skipping attachment for item: [{cal.Id}] in app: [{AppId}] because it has an invalid file extension. Allowed extensions are: [{_validFileExtensions.Value}]");
                            return;
                        }


                        // Read bytes and convert to Base64
                        cal.Content = Convert.ToBase64String(File.ReadAllBytes(fileFullPath));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"An error occurred while processing the file upload for item: [{cal.Id}] in app: [{AppId}]. Error: {ex.Message}");
                    // Logs the failure with the item ids and rethrows the same exception, which
                    // IndexTrainingCalendar then wraps again.
                    throw;
                }
                
            }
        }

        #endregion
    }
}
