/*
 * Keeps an Elasticsearch index of job postings in step with the jobs held in the repository. The
 * constructor points a client at a single local node, maps Models.Job to the given index name and
 * creates the index when it is missing. BulkIndexAll compares the current job count and ETag hash
 * with the last bulk history recorded for AppId, and only on a difference or a forced task drops,
 * recreates and refills the index, then records a new history row. IndexJob and DeleteJob handle
 * one posting at a time, and BulkDeleteAll removes every listed posting and then the index. Before
 * a posting is sent, the builder methods attach a breadcrumb, suggestion input, tag ids and three
 * analysed search fields, each of which queries the repository per job.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Tags;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using Serilog;
using BribeRix.Models;
using Newtonsoft.Json;
using BribeRix.Services.Interceptors;
using BribeRix.Database.Command;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.Jobs;
using BribeRix.Database.Command.Sites;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Calls that reach this class through an Autofac interception proxy are passed through
    /// InvocationLogger first.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class JobIndexingService : BaseIndexingService, IBulkIndexingService, IJobIndexingService
    {
        /// <summary>
        /// Stamped on every indexed document as its parent site.
        /// </summary>
        protected int SiteId = 1;
        /// <summary>
        /// Stamped on every document, and also the key for the bulk history rows, the application
        /// lookup in breadcrumbs and the tag query.
        /// </summary>
        protected int AppId = 8;

        public JobIndexingService(IRepository repository, ILogger logger, string indexName)
        {
            Repository = repository;
            Logger = logger;
            IndexName = indexName;
            var poolingConnection = new Uri("http://localhost:9200");
            // The default mapping lets IndexJob call IndexDocumentAsync without naming an index,
            // so single documents land in IndexName.
            var connectionSettings = new ConnectionSettings(new SingleNodeConnectionPool(poolingConnection), JsonNetSerializer.Default).DefaultMappingFor<Models.Job>(m => m.IndexName(IndexName));
            EsClient = new ElasticClient(connectionSettings);

            // Constructing the service makes synchronous calls to the cluster.
            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }
        }

        /// <summary>
        /// A failed query and an empty job list both give false.
        /// </summary>
        public bool HasItems()
        {
            var command = new ListJobs(Repository);
            if (!command.execute())
            {
                return false;
            }
            var jobs = command.Result();
            return jobs.Count() > 0;
        }

        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListJobs(Repository);
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }
            var jobs = command.Result();
            var totalErrors = 0;
            var hash = ETag(jobs);

            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);
            historyCommand.execute();
            var history = historyCommand.Result();

            // For example, if the last history holds 120 items with hash H and the database still
            // has 120 jobs hashing to H, nothing is rebuilt and null is returned unless task.Force
            // is set; a 121st job, or an edit that changes the hash, triggers a full rebuild.
            if ((history.ItemCount != jobs.Count() || history.ETag != hash) || task.Force)
            {
                // An existing index is dropped and recreated so postings removed from the database
                // do not survive the rebuild; a missing index is created all the same.
                if (IndexExists(IndexName))
                {
                    EsClient.Indices.Delete(IndexName);
                }
                CreateIndex(IndexName);

                var bulkIndexer = new BulkDescriptor();

                // Jobs are changed in place; if a builder throws, that job never reaches
                // bulkIndexer. With 50 jobs and 2 failures, 48 operations are sent and
                // totalIndexed is 48.
                foreach (var job in jobs)
                {
                    try
                    {
                        // Set the required search index Models.Job properties
                        job.AppId = AppId;
                        job.ParentSiteID = SiteId;
                        job.Breadcrumb = BuildBreadcrumb(job);
                        job.Suggest = BuildSuggest(job);
                        job.Tags = BuildTags(job);

                        //Put index on Job Models.Job and not required fields
                        job._primarySearch = job.Title;
                        if (!string.IsNullOrWhiteSpace(job.Qualifications))
                        {
                            job._secondarySearch = job.Qualifications;
                        }
                        // Extract all other searchable fields
                        var regularFields = new string[] { job.Company, job.Department, job.Division, job.JobPostingNumber, job.Hours };
                        // string.Join turns null fields into empty strings, so missing values
                        // leave only extra spaces.
                        job._regularSearch = string.Join(" ", regularFields);
                        
                        // The explicit Id makes a later single IndexJob or DeleteJob address the
                        // same document.
                        bulkIndexer.Index<Models.Job>(i => i.Document(job).Id(job.Id).Index(IndexName));
                    }
                    catch (Exception ex)
                    {
                        totalErrors++;
                        Logger.Error("Job bulk index all error for app id: " + job.AppId + " and item id: " + job.Id + ": " + ex.Message + ex.StackTrace);
                    }
                }
                // Postings that failed to build were left out of the bulk request and are not counted.
                var totalIndexed = jobs.Count() - totalErrors;

                // The operation count is reachable only through the IBulkRequest interface.
                var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;
                var errors = "";
                BulkResponse response = null;

                // With no jobs, or with every job failing, no request is sent, the response stays
                // null and the history row is still written with an empty error string.
                if (operationsCount > 0)
                {
                    response = await EsClient.BulkAsync(bulkIndexer);
                    // Errors inside an accepted bulk request also make the response invalid, and
                    // their details go into the history row.
                    errors = response.IsValid ? "" : response.DebugInformation;
                }

                //Save bulk index task history
                var addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
                addHistory.execute();

                return response;
            }
            // Null here means the index was left untouched; the rebuild path can also return null
            // when it had nothing to send.
            return null;
        }

        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListJobs(Repository);

            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }

            var jobs = command.Result();
            var bulkIndexer = new BulkDescriptor();

            foreach (var job in jobs)
            {
                // Each delete is keyed by the job id in IndexName.
                bulkIndexer.Delete<Models.Job>(i => i.Document(job).Id(job.Id).Index(IndexName));
            }

            // perform the bulk delete
            var response = await EsClient.BulkAsync(bulkIndexer);
            // The index is dropped only after every delete succeeded, or when there was none; on a
            // failed bulk response the index and any remaining documents stay.
            if (response.IsValid || !jobs.Any())
            {
                // delete the index
                EsClient.Indices.Delete(IndexName);
            }
            return response;
        }

        /// <summary>
        /// Builder failures are only logged: the document is still sent with whatever fields were
        /// set before the exception.
        /// </summary>
        public async Task<IndexResponse> IndexJob(Models.Job job)
        {
            try
            {
                //Set up job properties for the indexing model
                job.AppId = AppId;
                job.ParentSiteID = SiteId;
                job.Breadcrumb = BuildBreadcrumb(job);
                job.Suggest = BuildSuggest(job);
                job.Tags = BuildTags(job);

                //Put index on Job Models.Job and not required fields
                job._primarySearch = job.Title;
                if (!string.IsNullOrWhiteSpace(job.Qualifications))
                {
                    job._secondarySearch = job.Qualifications;
                }
                // Extract all other searchable fields
                var regularFields = new string[] { job.Company, job.Department, job.Division, job.JobPostingNumber, job.Hours };
                job._regularSearch = string.Join(" ", regularFields);

            }
            catch (Exception ex)
            {
                Logger.Error("Job individual indexing error for app id: " + job.AppId + " and item id: " + job.Id + ": " + ex.Message + ex.StackTrace);
            }
            return await EsClient.IndexDocumentAsync(job);
        }

        public async Task<DeleteResponse> DeleteJob(Models.Job job)
        {
            // A missing document gives a null result rather than a delete response, so callers
            // must handle null.
            var response = await EsClient.DocumentExistsAsync<Models.Job>(new DocumentPath<Models.Job>(job.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync<Models.Job>(new DocumentPath<Models.Job>(job.Id).Index(IndexName));
            }
            return null;
        }

        /// <summary>
        /// Create the current Job index
        /// </summary>
        /// <param name="name"></param>
        protected bool CreateIndex(string name)
        {
            // Zero replicas and one shard are applied both through IndexState and again in the
            // explicit settings below.
            var indexSettings = new IndexSettings();
            indexSettings.NumberOfReplicas = 0;
            indexSettings.NumberOfShards = 1;

            var indexConfig = new IndexState
            {
                Settings = indexSettings
            };

            // BM25 with b set to 0 turns off field-length normalisation, so a match in a short
            // title scores the same as in a long one. The lowercase_stop analyzer is the standard
            // analyzer with the English stop word list, and it is used by all three search fields.
            // Suggest is mapped as a completion field for prefix suggestions. Every index created
            // here also gets the alias "job", which a rebuild puts back after the delete.
            EsClient.Indices.Create(name, c => c
                .InitializeUsing(indexConfig)
                .Settings(s => s
                    .NumberOfReplicas(indexSettings.NumberOfReplicas)
                    .NumberOfShards(indexSettings.NumberOfShards)
                    .Similarity(sd => sd
                        .BM25("default", bm => bm
                            .K1(1.2)
                            .B(0)))
                    .Analysis(a => a
                        .Analyzers(ad => ad
                            .Standard("lowercase_stop", st => st.StopWords("_english_")))))
                .Mappings(m => m
                            .Map<Models.Job>(mp =>
                                mp
                                .AutoMap()
                                .Properties(ps => ps
                                    .Completion(cn => cn
                                    .Name(p => p.Suggest))
                                    //Primary search field - Job Title
                                    .Text(t => t.Name(n => n._primarySearch).Analyzer("lowercase_stop"))
                                    //Secondary search field - Qualifications
                                    .Text(t => t.Name(n => n._secondarySearch).Analyzer("lowercase_stop"))
                                    //Regular fields
                                    .Text(t => t.Name(n => n._regularSearch).Analyzer("lowercase_stop"))
                                    )))
                .Aliases(a => a.Alias("job"))
            );
            // The result only says whether the index exists afterwards, not whether this create
            // call succeeded.
            return IndexExists(name);
        }

        /// <summary>
        /// Builds three entries in order: parent site, application, then job category. The
        /// application and site lookups depend only on AppId, so they yield the same first two
        /// entries for every job.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(Models.Job job)
        {
            var breadcrumb = new Breadcrumb();
            breadcrumb.Path = new List<KeyValuePair<string, string>>(); ;
            // Get parent ids
            var appCommand = new FindApplication(Repository, AppId);
            appCommand.execute();
            var application = appCommand.Result();
            var siteCommand = new FindSite(Repository, application.ParentSiteID);
            siteCommand.execute();
            var parentSite = siteCommand.Result();
            // For a parent site with Id 3 the link is "/Site/view.cfm?siteID=3".
            breadcrumb.Path.Add(new KeyValuePair<string, string>(parentSite.Title, string.Format("/Site/view.cfm?siteID={0}", parentSite.Id)));

            // The application's own Link gets an appID query, filled in with application.Id by the
            // next Format call.
            var apppath = application.Link + "?appID={0}";

            breadcrumb.Path.Add(new KeyValuePair<string, string>(application.Title, string.Format(apppath, application.Id)));
            
            
            var categoryCommand = new FindJobCategory(Repository, job.CategoryID); 
            categoryCommand.execute();
            var category = categoryCommand.Result();

            // The category link is built from the fixed AppId and the job's CategoryID, not from
            // the category record.
            breadcrumb.Path.Add(new KeyValuePair<string, string>(category.Name, string.Format("/JobPostings/view_items.cfm?appID={0}&CategoryID={1}", AppId, job.CategoryID)));
       

            return breadcrumb;
        }

        /// <summary>
        /// The title is always an input; qualifications are added only when they are not blank,
        /// matching how _secondarySearch is set.
        /// </summary>
        protected CompletionField BuildSuggest(Models.Job job)
        {
            var suggestionFields = new List<string>() { job.Title };
            if (!string.IsNullOrWhiteSpace(job.Qualifications))
            {
                suggestionFields.Add(job.Qualifications);
            }
            
            return new CompletionField
            {
                Input = suggestionFields.ToArray()
            };
        }

        /// <summary>
        /// Returns the TagID of each tag the repository links to this job under AppId, as strings;
        /// with no links the array is empty.
        /// </summary>
        protected string[] BuildTags(Models.Job job)
        {
            //here for the tags, there are the level where the tag is store with asset_id and settingID
            // could be more than one tag link to one asset.
            // it reads all tags for the current app and then check for tags link to current Job id)
            var tagIds = new List<string> { };

            var command = new ListTags(Repository, AppId, job.Id);
            command.execute();
            var tags = command.Result();

            foreach (var tag in tags)
            {
                tagIds.Add(tag.TagID.ToString());
            }

            return tagIds.ToArray();

        }
    }
}
