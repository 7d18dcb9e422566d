/*
 * Indexes form records from the repository into an Elasticsearch index and extracts the text of
 * attached files through an ingest pipeline. The constructor builds a client for one fixed node,
 * creates the index if it is missing and registers the "attachments" pipeline, so indexing calls
 * can rely on both. BulkIndexAll lists the forms and compares their count and hash with the last
 * recorded history, skipping the run unless forced. Forms with a FileName go one by one through
 * IndexForm, which reads the file as base64 Content. Other forms are queued into a single bulk
 * request with empty Content. Both paths stamp the fixed app and site ids and add a breadcrumb,
 * suggest inputs and tag ids from repository lookups, and a history row is written after each run
 * that is not skipped.
 */
using Autofac.Extras.DynamicProxy;
using Elasticsearch.Net;
using BribeRix.Database;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.Forms;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Tags;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Models;
using Nest;
using Nest.JsonNetSerializer;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// The Intercept attribute wraps calls in InvocationLogger when the type is resolved through
    /// Autofac with interception enabled.
    /// </summary>
    [Intercept(typeof(Interceptors.InvocationLogger))]
    public class FormIndexingService : BaseIndexingService, IBulkIndexingService, IFormIndexingService
    {
        protected UtilityHelper UtilityHelper;
        protected IAppSettingService AppSettingService;
        /// <summary>
        /// Stamped as ParentSiteID on every indexed form; the breadcrumb's site comes from the
        /// application record, not from this field.
        /// </summary>
        protected int SiteId = 1;
        /// <summary>
        /// Stamped on each document and used for the history lookup, tag lookup, category links and
        /// the file folder, e.g. Forms\files7 with the value shown.
        /// </summary>
        protected int AppId = 7;

        public FormIndexingService(IRepository repository, ILogger logger, IAppSettingService appSettingService, string indexName)
        {
            Repository = repository;
            Logger = logger;
            AppSettingService = appSettingService;
            IndexName = indexName;
            UtilityHelper = new UtilityHelper();

            // DefaultMappingFor sends Form documents to IndexName when no index is given, which is
            // why IndexForm can call IndexAsync without naming one.
            var connectionSettings = new ConnectionSettings(new SingleNodeConnectionPool(new Uri("http://localhost:9200")), JsonNetSerializer.Default)
                .DefaultMappingFor<Form>(m => m.IndexName(IndexName));

            EsClient = new ElasticClient(connectionSettings);

            // Constructing the service contacts the cluster, creating the index and putting the
            // pipeline, which replaces any pipeline with the same id.
            if (!IndexExists(IndexName))
                CreateIndex(IndexName);

            CreatePipeline();
        }

        /// <summary>
        /// Returns false both when the listing fails and when it yields no forms.
        /// </summary>
        public bool HasItems()
        {
            var command = new ListForm(Repository);
            if (!command.execute()) return false;
            var result = command.Result();
            return result.Count() > 0;
        }

        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListForm(Repository);
            // A failed listing aborts before anything is indexed or recorded.
            if (!command.execute()) throw new Exception("BulkIndexAll failed!");

            var forms = command.Result();
            var totalErrors = 0;
            var hash = ETag(forms);

            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);
            historyCommand.execute();
            var history = historyCommand.Result();

            // Example: 40 forms now, 40 last time and the same hash with Force false returns null
            // and writes no history, so callers must accept a null response.
            if ((history.ItemCount == forms.Count() && history.ETag == hash) &&
                task.Force == false)
                return null;

            // Checked again because the index may have been removed after construction.
            if (!IndexExists(IndexName))
                CreateIndex(IndexName);

            var bulkIndexer = new BulkDescriptor();

            foreach (var form in forms)
            {
                // Forms with a file are indexed individually so their bytes can be read; their
                // responses are not part of the returned BulkResponse.
                if (form.FileName != null)
                {
                    try
                    {
                        var single = await IndexForm(form);
                        // Turning an invalid response into an exception makes it count in
                        // totalErrors.
                        if (!single.IsValid) throw new Exception(single.DebugInformation);
                    }
                    catch (Exception ex)
                    {
                        totalErrors++;
                        Logger.Error($"Form bulk index all with attachment error for item id: {form.Id}: {ex.Message}{ex.StackTrace}");
                    }
                }
                else
                {
                    try
                    {
                        form.Content = "";
                        form.AppId = AppId;
                        form.ParentSiteID = SiteId;
                        form.Breadcrumb = BuildBreadcrumb(form);
                        form.Suggest = BuildSuggest(form);
                        form.Tags = BuildTags(form);
                        // For elk boosted search
                        form._primarySearch = form.Title;
                        if (!string.IsNullOrWhiteSpace(form.Description))
                            form._secondarySearch = form.Description;

                        // Only queued here; nothing is sent until BulkAsync below, and each
                        // document still passes through the attachments pipeline.
                        bulkIndexer.Index<Form>(i => i.Document(form).Id(form.Id).Index(IndexName).Pipeline("attachments"));
                    }
                    catch (Exception ex)
                    {
                        totalErrors++;
                        Logger.Error($"Form bulk index all error for item id: {form.Id}: {ex.Message}{ex.StackTrace}");
                    }
                }
            }

            // Counts every form not in error as indexed, including those sent individually; an
            // invalid response to one of those counts as an error.
            var totalIndexed = forms.Count() - totalErrors;
            // When every form had a file or failed, no bulk request is sent, the response stays
            // null and errors stays empty.
            int count = ((IBulkRequest)bulkIndexer).Operations.Count;
            var errors = "";
            BulkResponse response = null;
            if (count > 0)
            {
                response = await EsClient.BulkAsync(bulkIndexer);
                // Holds debug text for the whole bulk call; failures of single items inside it do
                // not raise totalErrors.
                errors = response.IsValid ? "" : response.DebugInformation;
            }
            // Storing the hash and count here is what lets the next run be skipped when nothing
            // changed.
            var addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
            addHistory.execute();
            return response;
        }

        /// <summary>
        /// Deletes by Id only the forms currently in the repository; indexed documents with no
        /// matching row are left alone.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListForm(Repository);
            if (!command.execute()) throw new Exception("BulkDeleteAll failed!");

            var forms = command.Result();
            var bulkIndexer = new BulkDescriptor();
            foreach (var form in forms)
            {
                bulkIndexer.Delete<Form>(i => i.Document(form).Id(form.Id).Index(IndexName));
            }

            return await EsClient.BulkAsync(bulkIndexer);
        }

        public async Task<IndexResponse> IndexForm(Form app)
        {
            try
            {
                // Content is filled before the other fields; any failure here is rethrown with the
                // form id prefixed to the message.
                SetFileUploadPathAndContent(app);
                app.AppId = AppId;
                app.ParentSiteID = SiteId;
                app.Breadcrumb = BuildBreadcrumb(app);
                app.Suggest = BuildSuggest(app);
                app.Tags = BuildTags(app);
                // For elk boosted search
                app._primarySearch = app.Title;
                if (!string.IsNullOrWhiteSpace(app.Description))
                    app._secondarySearch = app.Description;
            }
            catch (Exception ex)
            {
                throw new Exception($"Form individual index error for item id: {app.Id}: {ex.Message}{ex.StackTrace}");
            }

            return await EsClient.IndexAsync(app, i => i.Pipeline("attachments"));
        }

        public async Task<DeleteResponse> DeleteForm(Form app)
        {
            // Checking existence first makes a missing document return null instead of issuing a
            // delete.
            var response = await EsClient.DocumentExistsAsync<Form>(DocumentPath<Form>.Id(app.Id).Index(IndexName));
            if (response.Exists)
                return await EsClient.DeleteAsync<Form>(DocumentPath<Form>.Id(app.Id).Index(IndexName));
            return null;
        }

        protected bool CreateIndex(string name)
        {
            // One shard and no replicas; the same values are passed again in the Settings block.
            IndexSettings indexSettings = new IndexSettings();
            indexSettings.NumberOfReplicas = 0;
            indexSettings.NumberOfShards = 1;

            // BM25 with B set to 0 turns off length normalisation, and the path tokenizer splits
            // on backslashes so a\b\c yields a, a\b and a\b\c for prefix matching by folder.
            IndexState indexConfig = new IndexState()
            {
                Settings = indexSettings
            };
            // Mappings is called twice; the second call defines the path analyzer, search fields
            // and attachment object. The "form" alias is created with the index.
            EsClient.Indices.Create(name, c => c
            .InitializeUsing(indexConfig)
            .Mappings(ms => ms
                .Map<Form>(mp => mp
                    .AutoMap()
                    .Properties(ps => ps
                        .Completion(cn => cn
                            .Name(p => p.Suggest)))))
            .Settings(s => s
                .NumberOfReplicas(indexSettings.NumberOfReplicas)
                .NumberOfShards(indexSettings.NumberOfShards)
                .Similarity(sd => sd
                    .BM25("default", bm => bm
                        .B(0)
                        .K1(1.2)))
                .Analysis(a => a
                    .Analyzers(ad => ad
                        .Custom("windows_path_hierarchy_analyzer", ca => ca
                            .Tokenizer("windows_path_hierarchy_tokenizer"))
                        .Standard("lowercase_stop", st => st
                            .StopWords("_english_")))
                    .Tokenizers(t => t
                        .PathHierarchy("windows_path_hierarchy_tokenizer", ph => ph
                            .Delimiter('\\')))))
            .Mappings(ms => ms
                .Map<Form>(mp => mp
                    .AutoMap()
                    .Properties(ps => ps
                        .Text(s => s.Name(n => n.FileUploadPath).Analyzer("windows_path_hierarchy_analyzer"))
                        .Text(t => t.Name(n => n._primarySearch).Analyzer("lowercase_stop"))
                        .Text(t => t.Name(n => n._secondarySearch).Analyzer("lowercase_stop"))
                        .Text(t => t.Name(n => n._regularSearch).Analyzer("lowercase_stop"))
                        .Object<Nest.Attachment>(a => a.Name(n => n.Attachment).AutoMap()))))
            .Aliases(a => a.Alias("form"))
            );

            // The result reflects whether the index exists afterwards, not the Create response.
            return IndexExists(name);
        }

        /// <summary>
        /// Builds site, then application, then category entries; with app Link L and app Id 7 the
        /// second entry's URL is L?appID=7.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(Form form)
        {
            var breadcrumb = new Breadcrumb()
            {
                Path = new List<KeyValuePair<string, string>>(),
            };

            // These lookups run for every form indexed, so each form costs an application and site
            // query plus tags and possibly categories.
            var appCommand = new FindApplication(Repository, AppId);
            appCommand.execute();
            var app = appCommand.Result();

            var siteCommand = new FindSite(Repository, app.ParentSiteID);
            siteCommand.execute();
            var site = siteCommand.Result();


            breadcrumb.Path.Add(new KeyValuePair<string, string>(site.Title,
                $"/Site/view.cfm?siteID={site.Id}"));

            var appLink = app.Link + "?appID={0}";
            breadcrumb.Path.Add(new KeyValuePair<string, string>(app.Title,
                string.Format(appLink, app.Id)));


            // CategoryID only decides whether categories are added; they are listed by the form's
            // Id and each becomes its own entry.
            if (form.CategoryID != null)
            {
                var categoryCommand = new ListFormCategories(Repository, form.Id);
                categoryCommand.execute();
                var categories = categoryCommand.Result();
                foreach (var category in categories)
                {
                    breadcrumb.Path.Add(new KeyValuePair<string, string>(category.Name,
                        $"/Forms/view_items.cfm?MenuID={AppId}&CategoryID={category.Id}"));
                }
            }

            return breadcrumb;
        }

        /// <summary>
        /// Inputs are the title plus the description when it is not blank.
        /// </summary>
        protected CompletionField BuildSuggest(Form app)
        {
            var inputs = new List<string> {
                app.Title
            };
            if (!string.IsNullOrWhiteSpace(app.Description))
                inputs.Add(app.Description);
            return new CompletionField()
            {
                Input = inputs.ToArray()
            };
        }

        /// <summary>
        /// Tag ids are returned as strings; an empty array when the form has no tags.
        /// </summary>
        protected string[] BuildTags(Form form)
        {
            List<string> ids = new List<string>();

            var command = new ListTags(Repository, AppId, form.Id);
            command.execute();
            var tags = command.Result();
            foreach (var tag in tags)
            {
                ids.Add(tag.TagID.ToString());
            }

            return ids.ToArray();
        }

        /// <summary>
        /// The attachment processor parses base64 Content into Attachment, then the remove
        /// processor drops Content so the raw bytes are not kept in the source.
        /// </summary>
        protected void CreatePipeline()
        {
            EsClient.Ingest.PutPipeline("attachments", p => p
                .Description("Document attachment pipeline")
                .Processors(pr => pr
                    .Attachment<Form>(a => a
                        .Field(f => f.Content)
                        .TargetField(f => f.Attachment)
                    )
                    .Remove<Form>(r => r
                        .Field(f => f.Field(x => x.Content)))
                ));
        }

        protected void SetFileUploadPathAndContent(Form form)
        {
            // Cleared first so every early return leaves the form without file content.
            form.Content = "";

            if (form.FileName == null)
            {
                return;
            }

            // check settings
            AppSetting driveSetting = this.AppSettingService.FindAppSetting("Drive");
            AppSetting directFilePathSetting = this.AppSettingService.FindAppSetting("DirectFilePath");
            AppSetting maxFileSizeSetting = this.AppSettingService.FindAppSetting("ELASTIC_SEARCH_MAX_FILE_SIZE");
            AppSetting validExtensionsSetting = this.AppSettingService.FindAppSetting("ELASTIC_SEARCH_VALID_EXTENSIONS");

            try
            {
                // When the two settings are equal either gives the same path; otherwise
                // DirectFilePath is used.
                string basePath = driveSetting.Value == directFilePathSetting.Value ? driveSetting.Value : directFilePathSetting.Value;

                string appFolder = $@"Forms\files{AppId}";
                string filesDirectory = Path.Combine(basePath, appFolder);
                form.FileUploadPath = Path.Combine(filesDirectory, form.FileName);

                // If the folder or file is missing, Content stays empty but FileUploadPath is
                // still set and gets indexed.
                if (Directory.Exists(filesDirectory) && File.Exists(form.FileUploadPath))
                {
                    string normalizedFullPath = Path.GetFullPath(form.FileUploadPath);
                    FileInfo fileInfo = new FileInfo(normalizedFullPath);
                    // A value that does not parse as a long means no size limit; e.g. a limit of
                    // 10485760 skips a 20 MB file.
                    if (long.TryParse(maxFileSizeSetting.Value, out long maxBytes) && fileInfo.Length > maxBytes)
                    {
                        Logger.Information($"Skipping attachment for item: [{form.Id}] in app: [{AppId}]. File size exceeds maximum allowed setting of: {UtilityHelper.ConvertBytesToMB(maxBytes)}MB");
                        return;
                    }

                    // Compared case-insensitively: "Report.PDF" gives "pdf", and a setting " PDF ,
                    // docx" gives the set {pdf, docx}, so it matches.
                    string fileExtension = fileInfo.Extension.TrimStart('.').ToLower();
                    var validExtensions = new HashSet<string>(
                        validExtensionsSetting.Value.Split(',').Select(e => e.Trim().ToLower()));
                    if (!validExtensions.Contains(fileExtension))
                    {
                        Logger.Information($"Skipping attachment for item: [{form.Id}] in app: [{AppId}] because it has an invalid file extension. Allowed extensions are: [{validExtensionsSetting.Value}]");
                        return;
                    }

                    // Base64 is the form the pipeline's attachment processor reads from Content.
                    form.Content = Convert.ToBase64String(File.ReadAllBytes(normalizedFullPath));
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An error occurred while processing the file upload for item: [{form.Id}] in app: [{AppId}]. Error: {ex.Message}");
                // Rethrown after logging; IndexForm wraps it in another exception carrying the
                // form id.
                throw;
            }
        }
    }
}
