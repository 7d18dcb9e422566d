/*
 * Coordinates search indexing by keeping a lazily filled dictionary of per-app indexing services,
 * keyed by application id as text or by the fixed keys "sites", "pages" and "apps". The
 * whole-catalogue and per-site methods read the asset list, register a service for each recognised
 * asset model, then run bulk index or bulk delete on the matching services, wrapping indexing runs
 * in a BulkIndexTask record. The single-item and per-app methods load an entity through a
 * repository command, throw when the command reports failure, and pass the entity to a service
 * returned by a private getter that registers it on first use. The dictionary is the state every
 * method shares: whichever method registers an id first fixes that entry's service type and index
 * name, and later calls cast the cached entry to the interface they need.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command;
using BribeRix.Database.Command.Apps;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.Assets;
using BribeRix.Database.Command.BulkIndexTasks;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Blogs;
using BribeRix.Database.Command.CompanyStores;
using BribeRix.Database.Command.Directory;
using BribeRix.Database.Command.Events;
using BribeRix.Database.Command.Forms;
using BribeRix.Database.Command.Forums;
using BribeRix.Database.Command.GraphicApps;
using BribeRix.Database.Command.Jobs;
using BribeRix.Database.Command.Libraries;
using BribeRix.Database.Command.Marketplaces;
using BribeRix.Database.Command.Pages;
using BribeRix.Database.Command.Tickets;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.TrainingCalendars;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using Serilog;

#endregion Imports

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// With Autofac interception enabled for this registration, each call made through the proxy
    /// first passes through InvocationLogger.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class SearchIndexingService : ISearchIndexingService
    {
        #region Protected Members

        /// <summary>
        /// Passed unchanged into every repository command and every indexing service this class
        /// creates, so all of them work against the same repository instance.
        /// </summary>
        protected IRepository Repository;
        protected ILogger Logger;
        /// <summary>
        /// Assigned only by DeleteAllIndices, which builds a fresh client on every call; the other
        /// methods reach Elasticsearch through the indexing services, not through this field.
        /// </summary>
        protected ElasticClient EsClient;
        /// <summary>
        /// Cache of indexing services for the lifetime of this instance. Keys are application ids
        /// as decimal strings ("9", "31") or the three fixed names added in the constructor.
        /// Entries are added but never removed or replaced, so the first registration of a key
        /// decides its index name and service type.
        /// </summary>
        protected IDictionary<string, IBulkIndexingService> IndexingServices = new Dictionary<string, IBulkIndexingService>();
        /// <summary>
        /// Written into a BulkIndexTaskHistory row when a service's HasItems check throws during
        /// BulkIndexAll.
        /// </summary>
        protected int APPERROR = -1;

        #endregion Protected Members

        #region Constructor

        /// <summary>
        /// Registers the three services that are not tied to an application id, so they exist
        /// before any other method runs.
        /// </summary>
        public SearchIndexingService(IRepository repository, ILogger logger)
        {
            this.Repository = repository;
            this.Logger = logger;

            // These keys are not numeric. BulkIndexAll enumerates every entry and so includes
            // them, but the site-scoped methods match only asset ids and never reach them.
            IndexingServices.Add("sites", new SiteIndexingService(this.Repository, this.Logger, "sites"));
            IndexingServices.Add("pages", new PageIndexingService(this.Repository, this.Logger, "pages"));
            IndexingServices.Add("apps", new ApplicationIndexingService(this.Repository, this.Logger, "apps"));
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Removes every index on the cluster, not only the ones this class registers, and returns
        /// the raw delete response to the caller.
        /// </summary>
        public async Task<DeleteIndexResponse> DeleteAllIndices()
        {
            var node = new Uri("http://localhost:9200");
            // The connection points at one fixed local node through a single-node pool, and the
            // Json.NET serializer replaces NEST's default one for documents.
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(node), JsonNetSerializer.Default);
            this.EsClient = new ElasticClient(settings);

            // Indices.All addresses every index on the node in a single delete request.
            return await this.EsClient.Indices.DeleteAsync(Indices.All);
        }

        /// <summary>
        /// Full rebuild: wipes all indices, opens a task record, registers a service for each
        /// asset, bulk indexes every registered service that reports items, then stamps the task a
        /// second time. The returned array holds one BulkResponse per service that produced one, in
        /// the order the dictionary is enumerated.
        /// </summary>
        public async Task<BulkResponse[]> BulkIndexAll()
        {
            // Deletion runs before anything else, so a failure later in this method leaves the
            // cluster without the indices it removed.
            await this.DeleteAllIndices();

            // The task is stamped with the current local time under the label "all"; its ID is
            // what the history rows and the closing ChangeBulkIndexTask refer to.
            var taskCommand = new AddBulkIndexTask(Repository, "all", DateTime.Now);
            taskCommand.execute();
            var indexTask = taskCommand.Result();
            // The flag is set on the object returned by the command, and that same object is
            // handed to each service's BulkIndexAll below.
            indexTask.Force = true;

            var responses = new List<BulkResponse>();

            var command = new ListAssets(this.Repository);
            // A failed asset listing throws after the indices are already gone and the task row is
            // already created.
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }

            var assets = command.Result();

            // Registration finishes before the dictionary is enumerated below, because adding to a
            // Dictionary during a foreach over it throws InvalidOperationException.
            foreach (var a in assets)
            {
                // An id that some earlier call already registered keeps its existing service,
                // including the index name chosen at that time.
                if (!IndexingServices.ContainsKey(a.Id.ToString()))
                {
                    // With no default branch, an asset whose Model matches none of these cases
                    // gets no service and is never indexed.
                    switch (a.Model)
                    {
                        // Employee, Form, Job and Marketplace services write to fixed index names
                        // whatever the asset id is, so two assets of one of these models would
                        // share an index.
                        case "Employee":
                            IndexingServices.Add(a.Id.ToString(), new EmployeeIndexingService(this.Repository, this.Logger, "employees"));
                            break;

                        case "Form":
                            IndexingServices.Add(a.Id.ToString(), new FormIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), "forms"));
                            break;

                        case "Job":
                            IndexingServices.Add(a.Id.ToString(), new JobIndexingService(this.Repository, this.Logger, "jobs"));
                            break;

                        case "Event":
                            // Example: id 9 gives "events", id 42 gives "events42". The asset's
                            // ParentSiteID and Id are passed so the service is scoped to that app.
                            IndexingServices.Add(a.Id.ToString(), new EventIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("events{0}", a.Id == 9 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "TrainingCalendar":
                            // Example: id 10 gives "trainingcalendar" + "s" = "trainingcalendars",
                            // id 33 gives "trainingcalendar33".
                            IndexingServices.Add(a.Id.ToString(), new TrainingCalendarIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("trainingcalendar{0}", a.Id == 10 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "Library":
                            // Here the special id selects a whole literal: 12 gives "libraries",
                            // and 55 gives "library55".
                            IndexingServices.Add(a.Id.ToString(), new LibraryIndexingService(this.Repository, this.Logger, a.Id == 12 ? "libraries" : String.Format("library{0}", a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "Forum":
                            // Example: id 16 gives "forums", id 61 gives "forum61".
                            IndexingServices.Add(a.Id.ToString(), new ForumIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("forum{0}", a.Id == 16 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "Marketplace":
                            IndexingServices.Add(a.Id.ToString(), new MarketplaceIndexingService(this.Repository, this.Logger, "marketplaces"));
                            break;

                        case "GraphicApp":
                            // Example: id 23 gives "graphicapps", id 70 gives "graphicapp70".
                            IndexingServices.Add(a.Id.ToString(), new GraphicAppIndexingService(this.Repository, this.Logger, String.Format("graphicapp{0}", a.Id == 23 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "SupportDesk":
                            // Example: id 27 gives "sdforms", id 80 gives "sdforms80".
                            IndexingServices.Add(a.Id.ToString(), new SupportDeskIndexingService(this.Repository, this.Logger, String.Format("sdforms{0}", a.Id == 27 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "CompanyStore":
                            // Example: id 29 gives "companystores", id 44 gives "companystore44".
                            IndexingServices.Add(a.Id.ToString(), new CompanyStoreIndexingService(this.Repository, this.Logger, String.Format("companystore{0}", a.Id == 29 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "BlogPost":
                            // Example: id 30 gives "blogposts", id 52 gives "blogposts52".
                            IndexingServices.Add(a.Id.ToString(), new BlogPostIndexingService(this.Repository, this.Logger, String.Format("blogposts{0}", a.Id == 30 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "AppBuilder":
                            // The trailing "appbuilder" argument and the "appbuilderdata" prefix
                            // set this AppBuilderIndexingService apart from the "document" variant
                            // built in the next case.
                            IndexingServices.Add(a.Id.ToString(), new AppBuilderIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("appbuilderdata{0}", a.Id == 31 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id, "appbuilder"));
                            break;

                        case "Document":
                            // The same service class as AppBuilder, built with the "documents"
                            // prefix and the "document" argument; id 31 gives "documents" and id
                            // 64 gives "documents64".
                            IndexingServices.Add(a.Id.ToString(), new AppBuilderIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("documents{0}", a.Id == 31 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id, "document"));
                            break;
                    }
                }
            }

            // Every registered entry runs here, including the constructor's "sites", "pages" and
            // "apps" and any ids that other methods registered earlier on this instance.
            foreach (var kvp in IndexingServices)
            {
                var service = kvp.Value;

                // Starting at false means a service whose HasItems throws is skipped rather than
                // bulk indexed.
                var hasItems = false;
                try
                {
                    hasItems = service.HasItems();
                }
                catch (Exception e)
                {
                    // The message and stack trace are concatenated with no separator between them.
                    Logger.Error(string.Format("BulkIndexAll in SearchIndexingService failed on app id {0} with error message {1}{2}", kvp.Key.ToString(), e.Message, e.StackTrace));
                    var appId = 0;
                    // Only numeric keys can produce a history row; a failure on "sites", "pages"
                    // or "apps" is logged but not recorded against the task.
                    if (int.TryParse(kvp.Key, out appId))
                    {
                        // The history row ties the failure to this run's task ID and the app id
                        // parsed from the key, and carries APPERROR and the exception message.
                        var addHistory = new AddBulkIndexTaskHistory(Repository, indexTask.ID, appId, APPERROR, "", e.Message, 1);
                        addHistory.execute();
                    }
                }

                // Services reporting no items are skipped, so they add no response to the result.
                if (hasItems)
                {
                    // Exceptions from the bulk call are not caught here; one would end the whole
                    // run before the closing task update below.
                    var result = await service.BulkIndexAll(indexTask);
                    // A null result is left out, so the array can be shorter than the number of
                    // services that were indexed.
                    if (result != null)
                    {
                        responses.Add(result);
                    }
                }
            }

            // Second timestamp on the same task ID, taken once every service has finished.
            var taskChange = new ChangeBulkIndexTask(Repository, indexTask.ID, DateTime.Now);
            taskChange.execute();

            return responses.ToArray();
        }

        /// <summary>
        /// Same flow as BulkIndexAll, limited to the assets ListAssetsBySite returns for SiteId and
        /// without deleting any indices first.
        /// </summary>
        public async Task<BulkResponse[]> BulkIndexAllBySite(int SiteId)
        {
            // The task is labelled "all" here as well, so the label alone does not tell a site run
            // from a full run.
            var taskCommand = new AddBulkIndexTask(Repository, "all", DateTime.Now);
            taskCommand.execute();
            var indexTask = taskCommand.Result();
            indexTask.Force = true;

            var responses = new List<BulkResponse>();

            // A failed listing throws before any service runs, but after the task row has been
            // created.
            var command = new ListAssetsBySite(this.Repository, SiteId);
            if (!command.execute())
            {
                throw new Exception("BulkIndexAllBySite failed!");
            }

            var assets = command.Result();

            // Records which dictionary keys belong to this site; the loop further down uses it to
            // filter the shared dictionary.
            var SiteKeys = new List<string>();

            foreach (var a in assets)
            {
                var key = a.Id.ToString();

                // The key is recorded even when the model has no case below; such a key has no
                // dictionary entry and so is never matched in the second loop.
                SiteKeys.Add(key);

                // An id already present keeps its cached service, whatever model this asset
                // reports now.
                if (!IndexingServices.ContainsKey(key))
                {
                    switch (a.Model)
                    {
                        case "Employee":
                            IndexingServices.Add(key, new EmployeeIndexingService(this.Repository, this.Logger, "employees"));
                            break;

                        case "Form":
                            IndexingServices.Add(key, new FormIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), "forms"));
                            break;

                        case "Job":
                            IndexingServices.Add(key, new JobIndexingService(this.Repository, this.Logger, "jobs"));
                            break;

                        case "Event":
                            IndexingServices.Add(key, new EventIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("events{0}", a.Id == 9 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "TrainingCalendar":
                            // As in BulkIndexAll, the special ids here and in the site-scoped
                            // methods below map to the plural name, for example TrainingCalendar
                            // 10 to "trainingcalendars". Whichever method registers an id first
                            // fixes its index name for the life of this instance.
                            IndexingServices.Add(key, new TrainingCalendarIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("trainingcalendar{0}", a.Id == 10 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "Library":
                            IndexingServices.Add(key, new LibraryIndexingService(this.Repository, this.Logger, a.Id == 12 ? "libraries" : String.Format("library{0}", a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "Forum":
                            IndexingServices.Add(key, new ForumIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("forum{0}", a.Id == 16 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "Marketplace":
                            IndexingServices.Add(key, new MarketplaceIndexingService(this.Repository, this.Logger, "marketplaces"));
                            break;

                        case "GraphicApp":
                            IndexingServices.Add(key, new GraphicAppIndexingService(this.Repository, this.Logger, String.Format("graphicapp{0}", a.Id == 23 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "SupportDesk":
                            IndexingServices.Add(key, new SupportDeskIndexingService(this.Repository, this.Logger, String.Format("sdforms{0}", a.Id == 27 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "CompanyStore":
                            IndexingServices.Add(key, new CompanyStoreIndexingService(this.Repository, this.Logger, String.Format("companystore{0}", a.Id == 29 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "BlogPost":
                            IndexingServices.Add(key, new BlogPostIndexingService(this.Repository, this.Logger, String.Format("blogposts{0}", a.Id == 30 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "AppBuilder":
                            IndexingServices.Add(key, new AppBuilderIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("appbuilderdata{0}", a.Id == 31 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id, "appbuilder"));
                            break;

                        case "Document":
                            IndexingServices.Add(key, new AppBuilderIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("documents{0}", a.Id == 31 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id, "document"));
                            break;
                    }
                }
            }

            // Enumerating the whole dictionary and filtering with List.Contains costs one linear
            // search per registered entry.
            foreach (var kvp in IndexingServices)
            {
                // Only the site's asset ids pass, so "sites", "pages", "apps" and ids from other
                // sites are skipped.
                if (SiteKeys.Contains(kvp.Key))
                {
                    var service = kvp.Value;

                    // Unlike BulkIndexAll, a HasItems exception here is not caught and ends the
                    // run without the closing task update.
                    if (service.HasItems())
                    {
                        var result = await service.BulkIndexAll(indexTask);
                        if (result != null)
                        {
                            responses.Add(result);
                        }
                    }
                }
            }

            // Marks the task's second timestamp once every matching service has been processed.
            var taskChange = new ChangeBulkIndexTask(Repository, indexTask.ID, DateTime.Now);
            taskChange.execute();

            // Holds one non-null response per site service that reported items.
            return responses.ToArray();
        }

        /// <summary>
        /// Removes the indexed documents of every app on one site, building the same per-asset
        /// services as the indexing methods; no task record is created.
        /// </summary>
        public async Task<BulkResponse[]> BulkDeleteAllBySite(int SiteId)
        {
            // Collects one entry per service whose BulkDeleteAll returns non-null.
            var responses = new List<BulkResponse>();

            // A failed listing throws before any delete is issued.
            var command = new ListAssetsBySite(this.Repository, SiteId);
            if (!command.execute())
            {
                throw new Exception("BulkDeleteAllBySite failed!");
            }

            var assets = command.Result();

            // Keys of this site's assets; used to limit the delete loop to this site.
            var SiteKeys = new List<string>();

            foreach (var a in assets)
            {
                var key = a.Id.ToString();

                // Duplicate ids add duplicate keys, which is harmless because Contains only asks
                // whether a key is present.
                SiteKeys.Add(key);

                // Services created here stay cached, so a later indexing call for the same id
                // reuses them and their index names.
                if (!IndexingServices.ContainsKey(key))
                {
                    switch (a.Model)
                    {
                        case "Employee":
                            IndexingServices.Add(key, new EmployeeIndexingService(this.Repository, this.Logger, "employees"));
                            break;

                        case "Form":
                            IndexingServices.Add(key, new FormIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), "forms"));
                            break;

                        case "Job":
                            IndexingServices.Add(key, new JobIndexingService(this.Repository, this.Logger, "jobs"));
                            break;

                        case "Event":
                            IndexingServices.Add(key, new EventIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("events{0}", a.Id == 9 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "TrainingCalendar":
                            IndexingServices.Add(key, new TrainingCalendarIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("trainingcalendar{0}", a.Id == 10 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "Library":
                            IndexingServices.Add(key, new LibraryIndexingService(this.Repository, this.Logger, a.Id == 12 ? "libraries" : String.Format("library{0}", a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "Forum":
                            IndexingServices.Add(key, new ForumIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("forum{0}", a.Id == 16 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "Marketplace":
                            IndexingServices.Add(key, new MarketplaceIndexingService(this.Repository, this.Logger, "marketplaces"));
                            break;

                        case "GraphicApp":
                            IndexingServices.Add(key, new GraphicAppIndexingService(this.Repository, this.Logger, String.Format("graphicapp{0}", a.Id == 23 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "SupportDesk":
                            IndexingServices.Add(key, new SupportDeskIndexingService(this.Repository, this.Logger, String.Format("sdforms{0}", a.Id == 27 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "CompanyStore":
                            IndexingServices.Add(key, new CompanyStoreIndexingService(this.Repository, this.Logger, String.Format("companystore{0}", a.Id == 29 ? "s" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "BlogPost":
                            IndexingServices.Add(key, new BlogPostIndexingService(this.Repository, this.Logger, String.Format("blogposts{0}", a.Id == 30 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id));
                            break;

                        case "AppBuilder":
                            IndexingServices.Add(key, new AppBuilderIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("appbuilderdata{0}", a.Id == 31 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id, "appbuilder"));
                            break;

                        case "Document":
                            IndexingServices.Add(key, new AppBuilderIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("documents{0}", a.Id == 31 ? "" : a.Id.ToString()), a.ParentSiteID, a.Id, "document"));
                            break;
                    }
                }
            }

            // Registration above is finished before this enumeration, so the dictionary is not
            // modified while being enumerated.
            foreach (var kvp in IndexingServices)
            {
                if (SiteKeys.Contains(kvp.Key))
                {
                    var service = kvp.Value;

                    // No HasItems check is made before the delete, so every matching service is
                    // asked to delete even if it has nothing indexed.
                    var result = await service.BulkDeleteAll();
                    if (result != null)
                    {
                        responses.Add(result);
                    }
                }
            }

            return responses.ToArray();
        }

        /// <summary>
        /// Deletes everything the app's AppBuilderIndexingService covers; the cast to
        /// IBulkIndexingService picks the bulk interface's method.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAppBuilder(int AppId)
        {
            var service = (IBulkIndexingService)GetAppBuilderIndexingService(AppId);

            return await service.BulkDeleteAll();
        }

        /// <summary>
        /// Removes only the archived items that ListArchivedAppBuilder returns, not the whole app's
        /// documents.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteArchivedAppBuilder(int AppId)
        {
            var service = GetAppBuilderIndexingService(AppId);

            // The command is scoped by AppId; when execute reports failure an exception is thrown
            // before any delete.
            var command = new ListArchivedAppBuilder(this.Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkIndexEmployeesByDepartment failed!");
            }

            var items = command.Result();

            // Count() enumerates the items once just to test for emptiness; an empty list sends no
            // request.
            if (items.Count() > 0)
            {
                return await service.BulkDeleteAppBuilderItems(items);
            }

            // Null tells the caller nothing was archived, as opposed to a BulkResponse from an
            // actual request.
            return null;
        }

        /// <summary>
        /// Indexes just the archived items of one app, using the same listing as the archived
        /// delete.
        /// </summary>
        public async Task<BulkResponse> BulkIndexArchivedAppBuilder(int AppId)
        {
            var service = GetAppBuilderIndexingService(AppId);

            var command = new ListArchivedAppBuilder(this.Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkIndexEmployeesByDepartment failed!");
            }

            var items = command.Result();

            if (items.Count() > 0)
            {
                // Only the listed items are sent, through the AppBuilder-specific bulk method
                // rather than the bulk index of the whole app.
                return await service.BulkIndexAppBuilderItems(items);
            }

            return null;
        }

        /// <summary>
        /// Reindexes a whole AppBuilder app under a new task labelled "appbuilder".
        /// </summary>
        public async Task<BulkResponse> BulkIndexAppBuilder(int AppId)
        {
            var service = (IBulkIndexingService)GetAppBuilderIndexingService(AppId);

            // Unlike BulkIndexAll, this method makes no ChangeBulkIndexTask call, so the task
            // keeps only its opening timestamp here.
            var taskCommand = new AddBulkIndexTask(Repository, "appbuilder", DateTime.Now);
            taskCommand.execute();
            var task = taskCommand.Result();
            task.Force = true;

            // The service receives the task with Force already set to true.
            return await service.BulkIndexAll(task);
        }

        /// <summary>
        /// Deletes the indexed posts of one blog inside one blog-post app.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteByBlog(int AppId, int BlogID)
        {
            var service = GetBlogPostIndexingService(AppId);

            // The listing is narrowed by both AppId and BlogID; a failed execute throws.
            var command = new ListBlogPostByBlog(this.Repository, AppId, BlogID);
            if (!command.execute())
            {
                throw new Exception("BulkDeleteByBlog failed!");
            }

            var posts = command.Result();

            if (posts.Count() > 0)
            {
                // An empty blog sends no request and the method returns null.
                return await service.BulkDeleteBlogPosts(posts);
            }

            return null;
        }

        /// <summary>
        /// Indexes every post that ListBlogPostByBlog returns for one blog in one app.
        /// </summary>
        public async Task<BulkResponse> BulkIndexByBlog(int AppId, int BlogID)
        {
            var service = GetBlogPostIndexingService(AppId);

            var command = new ListBlogPostByBlog(this.Repository, AppId, BlogID);
            if (!command.execute())
            {
                throw new Exception("BulkIndexByBlog failed!");
            }

            var posts = command.Result();

            if (posts.Count() > 0)
            {
                // The posts are passed to the service's blog-specific bulk method rather than its
                // BulkIndexAll.
                return await service.BulkIndexBlogPosts(posts);
            }

            return null;
        }

        /// <summary>
        /// Bulk delete of a whole company store app through the service cached under its id.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteCompanyStore(int AppId)
        {
            var service = (IBulkIndexingService)GetCompanyStoreIndexingService(AppId);

            return await service.BulkDeleteAll();
        }

        /// <summary>
        /// Reindexes a whole company store app under a task labelled "companystore".
        /// </summary>
        public async Task<BulkResponse> BulkIndexCompanyStore(int AppId)
        {
            var service = (IBulkIndexingService)GetCompanyStoreIndexingService(AppId);

            var taskCommand = new AddBulkIndexTask(Repository, "companystore", DateTime.Now);
            taskCommand.execute();
            var task = taskCommand.Result();
            task.Force = true;

            return await service.BulkIndexAll(task);
        }

        /// <summary>
        /// Indexes the employees that ListEmployeeByDepartment returns into the shared employee
        /// service cached under key "4".
        /// </summary>
        public async Task<BulkResponse> BulkIndexEmployeesByDepartment(int DepartmentId)
        {
            var service = GetEmployeeIndexingService();

            // A failed listing throws; an empty department returns null without a request.
            var command = new ListEmployeeByDepartment(this.Repository, DepartmentId);
            if (!command.execute())
            {
                throw new Exception("BulkIndexEmployeesByDepartment failed!");
            }

            var employees = command.Result();

            if (employees.Count() > 0)
            {
                // Only this department's employees are sent; other employees in the index are left
                // as they are.
                return await service.BulkIndexEmployees(employees);
            }

            return null;
        }

        /// <summary>
        /// Same as the department variant, with the list taken from ListEmployeeByDivision.
        /// </summary>
        public async Task<BulkResponse> BulkIndexEmployeesByDivision(int DivisionId)
        {
            var service = GetEmployeeIndexingService();

            var command = new ListEmployeeByDivision(this.Repository, DivisionId);
            if (!command.execute())
            {
                throw new Exception("BulkIndexEmployeesByDivision failed!");
            }

            var employees = command.Result();

            if (employees.Count() > 0)
            {
                return await service.BulkIndexEmployees(employees);
            }

            return null;

        }

        /// <summary>
        /// Removes one AppBuilder item from its app's index; the service is resolved before the
        /// item is looked up.
        /// </summary>
        public async Task<DeleteResponse> DeleteAppBuilderItem(int AppId, int ItemId)
        {
            var service = GetAppBuilderIndexingService(AppId);

            // The item is looked up by both AppId and ItemId; a failed lookup throws before the
            // service call.
            var command = new FindAppBuilder(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("DeleteAppBuilderItem failed!");
            }

            var app = command.Result();

            return await service.DeleteAppBuilder(app);
        }

        /// <summary>
        /// Indexes one AppBuilder item, using the same lookup as DeleteAppBuilderItem.
        /// </summary>
        public async Task<IndexResponse> IndexAppBuilderItem(int AppId, int ItemId)
        {
            var service = GetAppBuilderIndexingService(AppId);

            var command = new FindAppBuilder(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("IndexAppBuilderItem failed!");
            }

            var app = command.Result();

            return await service.IndexAppBuilder(app);
        }

        /// <summary>
        /// Removes one application's entry from the "apps" index.
        /// </summary>
        public async Task<DeleteResponse> DeleteApplication(int AppId)
        {
            // Registered by the constructor, so this getter returns the existing entry on a fresh
            // instance.
            var service = GetApplicationIndexingService();

            var command = new FindApplication(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("DeleteApplication failed!");
            }

            var app = command.Result();

            return await service.DeleteApplication(app);
        }

        /// <summary>
        /// Writes one application's entry to the "apps" index after loading it with
        /// FindApplication.
        /// </summary>
        public async Task<IndexResponse> IndexApplication(int AppId)
        {
            var service = GetApplicationIndexingService();

            var command = new FindApplication(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("IndexApplication failed!");
            }

            var app = command.Result();

            return await service.IndexApplication(app);
        }

        /// <summary>
        /// Removes one post, looked up by app and post id, through the blog-post service for that
        /// app.
        /// </summary>
        public async Task<DeleteResponse> DeleteBlogPost(int AppId, int PostId)
        {
            var service = GetBlogPostIndexingService(AppId);

            var command = new FindBlogPost(Repository, AppId, PostId);
            if (!command.execute())
            {
                throw new Exception("DeleteBlogPost failed!");
            }

            var post = command.Result();

            return await service.DeleteBlogPost(post);
        }

        /// <summary>
        /// Indexes one blog post, using the same lookup as DeleteBlogPost.
        /// </summary>
        public async Task<IndexResponse> IndexBlogPost(int AppId, int PostId)
        {
            var service = GetBlogPostIndexingService(AppId);

            var command = new FindBlogPost(Repository, AppId, PostId);
            if (!command.execute())
            {
                throw new Exception("IndexBlogPost failed!");
            }

            var post = command.Result();

            return await service.IndexBlogPost(post);
        }

        /// <summary>
        /// Removes one company store item; the lookup needs both the app id and the item id.
        /// </summary>
        public async Task<DeleteResponse> DeleteCompanyStoreItem(int AppId, int ItemId)
        {
            var service = GetCompanyStoreIndexingService(AppId);

            var command = new FindCompanyStore(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("DeleteCompanyStoreItem failed!");
            }

            var item = command.Result();

            return await service.DeleteCompanyStore(item);
        }

        /// <summary>
        /// Indexes one company store item from the same lookup as the delete.
        /// </summary>
        public async Task<IndexResponse> IndexCompanyStoreItem(int AppId, int ItemId)
        {
            var service = GetCompanyStoreIndexingService(AppId);

            var command = new FindCompanyStore(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("IndexCompanyStoreItem failed!");
            }

            var item = command.Result();

            return await service.IndexCompanyStore(item);
        }

        /// <summary>
        /// Removes one employee through the shared employee service under key "4".
        /// </summary>
        public async Task<DeleteResponse> DeleteEmployee(int EmployeeId)
        {
            var service = GetEmployeeIndexingService();

            var command = new FindEmployee(Repository, EmployeeId);
            if (!command.execute())
            {
                throw new Exception("DeleteEmployee failed!");
            }

            var employee = command.Result();

            return await service.DeleteEmployee(employee);
        }

        /// <summary>
        /// Indexes one employee found by FindEmployee.
        /// </summary>
        public async Task<IndexResponse> IndexEmployee(int EmployeeId)
        {
            var service = GetEmployeeIndexingService();

            var command = new FindEmployee(Repository, EmployeeId);
            if (!command.execute())
            {
                throw new Exception("IndexEmployee failed!");
            }

            var employee = command.Result();

            return await service.IndexEmployee(employee);
        }

        /// <summary>
        /// Removes one event from the index of the event app given by AppId.
        /// </summary>
        public async Task<DeleteResponse> DeleteEventItem(int AppId, int ItemId)
        {
            var service = GetEventIndexingService(AppId);

            var command = new FindEvent(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("DeleteEventItem failed!");
            }

            var item = command.Result();

            return await service.DeleteEvent(item);
        }

        /// <summary>
        /// Indexes one event found by app id and item id.
        /// </summary>
        public async Task<IndexResponse> IndexEventItem(int AppId, int ItemId)
        {
            var service = GetEventIndexingService(AppId);

            var command = new FindEvent(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("IndexEventItem failed!");
            }

            var item = command.Result();

            return await service.IndexEvent(item);
        }

        /// <summary>
        /// Deletes every document of one event app through the bulk interface.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteEvent(int AppId)
        {
            var service = (IBulkIndexingService)GetEventIndexingService(AppId);

            return await service.BulkDeleteAll();
        }

        /// <summary>
        /// Reindexes a whole event app under a task labelled "event".
        /// </summary>
        public async Task<BulkResponse> BulkIndexEvent(int AppId)
        {
            var service = (IBulkIndexingService)GetEventIndexingService(AppId);

            var taskCommand = new AddBulkIndexTask(Repository, "event", DateTime.Now);
            taskCommand.execute();
            var task = taskCommand.Result();
            task.Force = true;

            return await service.BulkIndexAll(task);
        }

        /// <summary>
        /// Removes one form through the single forms service under key "7".
        /// </summary>
        public async Task<DeleteResponse> DeleteForm(int FormId)
        {
            var service = GetFormIndexingService();

            var command = new FindForm(Repository, FormId);
            if (!command.execute())
            {
                throw new Exception("DeleteForm failed!");
            }

            var form = command.Result();

            return await service.DeleteForm(form);
        }

        /// <summary>
        /// Indexes one form found by FindForm.
        /// </summary>
        public async Task<IndexResponse> IndexForm(int FormId)
        {
            var service = GetFormIndexingService();

            var command = new FindForm(Repository, FormId);
            if (!command.execute())
            {
                throw new Exception("IndexForm failed!");
            }

            var form = command.Result();

            return await service.IndexForm(form);
        }

        /// <summary>
        /// Removes one forum item; the second argument is passed to FindForum as the item id within
        /// the app.
        /// </summary>
        public async Task<DeleteResponse> DeleteForumItem(int AppId, int ForumId)
        {
            var service = GetForumIndexingService(AppId);

            var command = new FindForum(Repository, AppId, ForumId);
            if (!command.execute())
            {
                throw new Exception("DeleteForumItem failed!");
            }

            var forum = command.Result();

            return await service.DeleteForum(forum);
        }

        /// <summary>
        /// Indexes one forum item found by app id and forum id.
        /// </summary>
        public async Task<IndexResponse> IndexForumItem(int AppId, int ForumId)
        {
            var service = GetForumIndexingService(AppId);

            var command = new FindForum(Repository, AppId, ForumId);
            if (!command.execute())
            {
                throw new Exception("IndexForumItem failed!");
            }

            var forum = command.Result();

            return await service.IndexForum(forum);
        }

        /// <summary>
        /// Deletes every document of one forum app.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteForum(int AppId)
        {
            var service = (IBulkIndexingService)GetForumIndexingService(AppId);

            return await service.BulkDeleteAll();
        }

        /// <summary>
        /// Reindexes a whole forum app under a task labelled "forum".
        /// </summary>
        public async Task<BulkResponse> BulkIndexForum(int AppId)
        {
            var service = (IBulkIndexingService)GetForumIndexingService(AppId);

            var taskCommand = new AddBulkIndexTask(Repository, "forum", DateTime.Now);
            taskCommand.execute();
            var task = taskCommand.Result();
            task.Force = true;

            return await service.BulkIndexAll(task);
        }

        /// <summary>
        /// Removes one graphic app item found by app id and item id.
        /// </summary>
        public async Task<DeleteResponse> DeleteGraphicAppItem(int AppId, int ItemId)
        {
            var service = GetGraphicAppIndexingService(AppId);

            var command = new FindGraphicApp(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("DeleteGraphicAppItem failed!");
            }

            var item = command.Result();

            return await service.DeleteGraphicApp(item);
        }

        /// <summary>
        /// Indexes one graphic app item from the same lookup.
        /// </summary>
        public async Task<IndexResponse> IndexGraphicAppItem(int AppId, int ItemId)
        {
            var service = GetGraphicAppIndexingService(AppId);

            var command = new FindGraphicApp(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("IndexGraphicAppItem failed!");
            }

            var item = command.Result();

            return await service.IndexGraphicApp(item);
        }

        /// <summary>
        /// Deletes every document of one graphic app.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteGraphicApp(int AppId)
        {
            var service = (IBulkIndexingService)GetGraphicAppIndexingService(AppId);

            return await service.BulkDeleteAll();
        }

        /// <summary>
        /// Reindexes a whole graphic app under a task labelled "graphicapp".
        /// </summary>
        public async Task<BulkResponse> BulkIndexGraphicApp(int AppId)
        {
            var service = (IBulkIndexingService)GetGraphicAppIndexingService(AppId);

            var taskCommand = new AddBulkIndexTask(Repository, "graphicapp", DateTime.Now);
            taskCommand.execute();
            var task = taskCommand.Result();
            task.Force = true;

            return await service.BulkIndexAll(task);
        }

        /// <summary>
        /// Removes one job through the jobs service under key "8".
        /// </summary>
        public async Task<DeleteResponse> DeleteJob(int JobId)
        {
            var service = GetJobIndexingService();

            var command = new FindJob(Repository, JobId);
            if (!command.execute())
            {
                throw new Exception("DeleteJob failed!");
            }

            var job = command.Result();

            return await service.DeleteJob(job);
        }

        /// <summary>
        /// Indexes one job found by FindJob.
        /// </summary>
        public async Task<IndexResponse> IndexJob(int JobId)
        {
            var service = GetJobIndexingService();

            var command = new FindJob(Repository, JobId);
            if (!command.execute())
            {
                throw new Exception("IndexJob failed!");
            }

            var job = command.Result();

            return await service.IndexJob(job);
        }

        /// <summary>
        /// Jobs live in one shared service, so no app id is needed for the bulk delete.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteJob()
        {
            var service = (IBulkIndexingService)GetJobIndexingService();

            return await service.BulkDeleteAll();
        }

        /// <summary>
        /// Reindexes all jobs; the task label here is "jobposting", not the index name "jobs".
        /// </summary>
        public async Task<BulkResponse> BulkIndexJob()
        {
            var service = (IBulkIndexingService)GetJobIndexingService();

            var taskCommand = new AddBulkIndexTask(Repository, "jobposting", DateTime.Now);
            taskCommand.execute();
            var task = taskCommand.Result();
            task.Force = true;

            return await service.BulkIndexAll(task);
        }

        /// <summary>
        /// Removes one library item found by app id and item id.
        /// </summary>
        public async Task<DeleteResponse> DeleteLibraryItem(int AppId, int ItemId)
        {
            var service = GetLibraryIndexingService(AppId);

            var command = new FindLibrary(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("DeleteLibraryItem failed!");
            }

            var item = command.Result();

            return await service.DeleteLibrary(item);
        }

        /// <summary>
        /// Indexes one library item from the same lookup.
        /// </summary>
        public async Task<IndexResponse> IndexLibraryItem(int AppId, int ItemId)
        {
            var service = GetLibraryIndexingService(AppId);

            var command = new FindLibrary(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("IndexLibraryItem failed!");
            }

            var item = command.Result();

            return await service.IndexLibrary(item);
        }

        /// <summary>
        /// Deletes every document of one library app.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteLibrary(int AppId)
        {
            var service = (IBulkIndexingService)GetLibraryIndexingService(AppId);

            return await service.BulkDeleteAll();
        }

        /// <summary>
        /// Reindexes a whole library app under a task labelled "library".
        /// </summary>
        public async Task<BulkResponse> BulkIndexLibrary(int AppId)
        {
            var service = (IBulkIndexingService)GetLibraryIndexingService(AppId);

            var taskCommand = new AddBulkIndexTask(Repository, "library", DateTime.Now);
            taskCommand.execute();
            var task = taskCommand.Result();
            task.Force = true;

            return await service.BulkIndexAll(task);
        }

        /// <summary>
        /// Marketplace items are looked up by item id alone, and the service is the single one
        /// under key "17".
        /// </summary>
        public async Task<DeleteResponse> DeleteMarketplaceItem(int ItemId)
        {
            var service = GetMarketplaceIndexingService();

            var command = new FindMarketplace(Repository, ItemId);
            if (!command.execute())
            {
                throw new Exception("DeleteMarketplaceItem failed!");
            }

            var item = command.Result();

            return await service.DeleteMarketplace(item);
        }

        /// <summary>
        /// Indexes one marketplace item found by FindMarketplace.
        /// </summary>
        public async Task<IndexResponse> IndexMarketplaceItem(int ItemId)
        {
            var service = GetMarketplaceIndexingService();

            var command = new FindMarketplace(Repository, ItemId);
            if (!command.execute())
            {
                throw new Exception("IndexMarketplaceItem failed!");
            }

            var item = command.Result();

            return await service.IndexMarketplace(item);
        }

        /// <summary>
        /// Deletes every document in the shared "marketplaces" index through the bulk interface.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteMarketplace()
        {
            var service = (IBulkIndexingService)GetMarketplaceIndexingService();

            return await service.BulkDeleteAll();
        }

        /// <summary>
        /// Reindexes the whole marketplace under a task labelled "marketplace".
        /// </summary>
        public async Task<BulkResponse> BulkIndexMarketplace()
        {
            var service = (IBulkIndexingService)GetMarketplaceIndexingService();

            var taskCommand = new AddBulkIndexTask(Repository, "marketplace", DateTime.Now);
            taskCommand.execute();
            var task = taskCommand.Result();
            task.Force = true;

            return await service.BulkIndexAll(task);
        }

        /// <summary>
        /// Removes one page through the service registered under "pages" in the constructor.
        /// </summary>
        public async Task<DeleteResponse> DeletePage(int PageId)
        {
            var service = GetPageIndexingService();

            var command = new FindPage(Repository, PageId);
            if (!command.execute())
            {
                throw new Exception("DeletePage failed!");
            }

            var page = command.Result();

            return await service.DeletePage(page);
        }

        /// <summary>
        /// Indexes one page found by FindPage.
        /// </summary>
        public async Task<IndexResponse> IndexPage(int PageId)
        {
            var service = GetPageIndexingService();

            var command = new FindPage(Repository, PageId);
            if (!command.execute())
            {
                throw new Exception("IndexPage failed!");
            }

            var page = command.Result();

            return await service.IndexPage(page);
        }

        /// <summary>
        /// Removes one site's entry through the "sites" service registered in the constructor.
        /// </summary>
        public async Task<DeleteResponse> DeleteSite(int SiteId)
        {
            var service = GetSiteIndexingService();

            var command = new FindSite(Repository, SiteId);
            if (!command.execute())
            {
                throw new Exception("DeleteSite failed!");
            }

            var site = command.Result();

            return await service.DeleteSite(site);
        }

        /// <summary>
        /// Indexes one site found by FindSite.
        /// </summary>
        public async Task<IndexResponse> IndexSite(int SiteId)
        {
            var service = GetSiteIndexingService();

            var command = new FindSite(Repository, SiteId);
            if (!command.execute())
            {
                throw new Exception("IndexSite failed!");
            }

            var site = command.Result();

            return await service.IndexSite(site);
        }

        /// <summary>
        /// Removes one support desk ticket found with FindTicket by app id and item id.
        /// </summary>
        public async Task<DeleteResponse> DeleteSupportDeskTicket(int AppId, int ItemId)
        {
            var service = GetSupportDeskIndexingService(AppId);

            var command = new FindTicket(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("DeleteSupportDeskTicket failed!");
            }

            var item = command.Result();

            return await service.DeleteTicket(item);
        }

        /// <summary>
        /// Indexes one support desk ticket from the same lookup.
        /// </summary>
        public async Task<IndexResponse> IndexSupportDeskTicket(int AppId, int ItemId)
        {
            var service = GetSupportDeskIndexingService(AppId);

            var command = new FindTicket(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("IndexSupportDeskTicket failed!");
            }

            var item = command.Result();

            return await service.IndexTicket(item);
        }

        /// <summary>
        /// Deletes every document of one support desk app.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteSupportDesk(int AppId)
        {
            var service = (IBulkIndexingService)GetSupportDeskIndexingService(AppId);

            return await service.BulkDeleteAll();
        }

        /// <summary>
        /// Reindexes a whole support desk app under a task labelled "supportdesk".
        /// </summary>
        public async Task<BulkResponse> BulkIndexSupportDesk(int AppId)
        {
            var service = (IBulkIndexingService)GetSupportDeskIndexingService(AppId);

            var taskCommand = new AddBulkIndexTask(Repository, "supportdesk", DateTime.Now);
            taskCommand.execute();
            var task = taskCommand.Result();
            task.Force = true;

            return await service.BulkIndexAll(task);
        }

        /// <summary>
        /// Removes one training calendar item found by app id and item id.
        /// </summary>
        public async Task<DeleteResponse> DeleteTrainingCalendarItem(int AppId, int ItemId)
        {
            var service = GetTrainingCalendarIndexingService(AppId);

            var command = new FindTrainingCalendar(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("DeleteTrainingCalendarItem failed!");
            }

            var item = command.Result();

            return await service.DeleteTrainingCalendar(item);
        }

        /// <summary>
        /// Indexes one training calendar item from the same lookup.
        /// </summary>
        public async Task<IndexResponse> IndexTrainingCalendarItem(int AppId, int ItemId)
        {
            var service = GetTrainingCalendarIndexingService(AppId);

            var command = new FindTrainingCalendar(Repository, AppId, ItemId);
            if (!command.execute())
            {
                throw new Exception("IndexTrainingCalendarItem failed!");
            }

            var item = command.Result();

            return await service.IndexTrainingCalendar(item);
        }

        /// <summary>
        /// Deletes every document of one training calendar app.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteTrainingCalendar(int AppId)
        {
            var service = (IBulkIndexingService)GetTrainingCalendarIndexingService(AppId);

            return await service.BulkDeleteAll();
        }

        /// <summary>
        /// Reindexes a whole training calendar app under a task labelled "trainingcalendar".
        /// </summary>
        public async Task<BulkResponse> BulkIndexTrainingCalendar(int AppId)
        {
            var service = (IBulkIndexingService)GetTrainingCalendarIndexingService(AppId);

            var taskCommand = new AddBulkIndexTask(Repository, "trainingcalendar", DateTime.Now);
            taskCommand.execute();
            var task = taskCommand.Result();
            task.Force = true;

            return await service.BulkIndexAll(task);
        }
        #endregion Public Methods

        /// <summary>
        /// Returns the AppBuilder or Documents service for an app id, creating it on first use. The
        /// application is loaded on every call, even when the service is already cached, because
        /// ParentSiteID and IsDocumentsApp are needed only when it is first registered.
        /// </summary>
        private IAppBuilderIndexingService GetAppBuilderIndexingService(int AppId)
        {
            //Find parent site of the app builder
            var find = new FindApplication(Repository, AppId);
            find.execute();
            var app = find.Result();
            var key = AppId.ToString();

            if (!IndexingServices.ContainsKey(key))
            {
                // The choice between the two variants comes from the application record, not from
                // an asset Model string as in the bulk methods.
                if (!app.IsDocumentsApp())
                {
                    IndexingServices.Add(key, new AppBuilderIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("appbuilderdata{0}", AppId == 31 ? "" : key), app.ParentSiteID, AppId, "appbuilder"));
                }
                else
                {
                    IndexingServices.Add(key, new AppBuilderIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("documents{0}", AppId == 31 ? "" : key), app.ParentSiteID, AppId, "document"));
                }
            }

            // The explicit cast throws InvalidCastException if an earlier call registered this id
            // as some other kind of service.
            return (IAppBuilderIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// Looks up the "apps" key, which the constructor already fills, and adds it only if it is
        /// missing.
        /// </summary>
        private IApplicationIndexingService GetApplicationIndexingService()
        {
            var key = "apps";

            if (!IndexingServices.ContainsKey(key))
            {
                IndexingServices.Add(key, new ApplicationIndexingService(this.Repository, this.Logger, key));
            }

            return (IApplicationIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// The app id doubles as the cache key; registering the service needs the application's
        /// ParentSiteID.
        /// </summary>
        private IBlogPostIndexingService GetBlogPostIndexingService(int AppId)
        {
            //Find parent site of the blog post service
            var find = new FindApplication(Repository, AppId);
            find.execute();
            var app = find.Result();
            var key = AppId.ToString();

            if (!IndexingServices.ContainsKey(key))
            {
                // Example: AppId 30 gives "blogposts" and AppId 52 gives "blogposts52".
                IndexingServices.Add(key, new BlogPostIndexingService(this.Repository, this.Logger, String.Format("blogposts{0}", AppId == 30 ? "" : key), app.ParentSiteID, AppId));
            }

            // Fails with InvalidCastException if the id was cached as a different kind of service.
            return (IBlogPostIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// Same lookup-then-register pattern as the other per-app getters, for company stores.
        /// </summary>
        private ICompanyStoreIndexingService GetCompanyStoreIndexingService(int AppId)
        {
            //Find parent site of the store
            var find = new FindApplication(Repository, AppId);
            find.execute();
            var app = find.Result();
            var key = AppId.ToString();

            if (!IndexingServices.ContainsKey(key))
            {
                // Example: AppId 29 gives "companystores" and AppId 44 gives "companystore44".
                IndexingServices.Add(key, new CompanyStoreIndexingService(this.Repository, this.Logger, String.Format("companystore{0}", AppId == 29 ? "s" : key), app.ParentSiteID, AppId));
            }

            return (ICompanyStoreIndexingService)IndexingServices[key];
        }

        private IEmployeeIndexingService GetEmployeeIndexingService()
        {
            //AppID 4 is the directory key id because there is only one instance of this service.
            var key = "4";

            // A service that BulkIndexAll registered under an Employee asset id is reused here
            // only when that id is 4.
            if (!IndexingServices.ContainsKey(key))
            {
                IndexingServices.Add(key, new EmployeeIndexingService(this.Repository, this.Logger, "employees"));
            }

            // The cast throws if key "4" was registered by a bulk method for an asset of a
            // different model.
            return (IEmployeeIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// Loads the application for its ParentSiteID, then registers the event service on the
        /// first call for this id.
        /// </summary>
        private IEventIndexingService GetEventIndexingService(int AppId)
        {
            //Find parent site of the event
            var find = new FindApplication(Repository, AppId);
            find.execute();
            var app = find.Result();
            var key = AppId.ToString();

            if (!IndexingServices.ContainsKey(key))
            {
                // Example: AppId 9 gives "events" and AppId 42 gives "events42".
                IndexingServices.Add(key, new EventIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("events{0}", AppId == 9 ? "" : key), app.ParentSiteID, AppId));
            }

            return (IEventIndexingService)IndexingServices[key];
        }

        //AppID 7 is the Forms key id because there is only one instance of this service.
        private IFormIndexingService GetFormIndexingService()
        {
            // Fixed key, so every form call shares one service and the "forms" index.
            var key = "7";

            if (!IndexingServices.ContainsKey(key))
            {
                IndexingServices.Add(key, new FormIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), "forms"));
            }

            // The cast throws InvalidCastException if "7" was registered for a non-form asset.
            return (IFormIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// Same pattern for forums: load the application, register the service if missing, then
        /// cast.
        /// </summary>
        private IForumIndexingService GetForumIndexingService(int AppId)
        {
            //Find parent site of the forum
            var find = new FindApplication(Repository, AppId);
            find.execute();
            var app = find.Result();
            var key = AppId.ToString();
                        
            if (!IndexingServices.ContainsKey(key))
            {
                // Example: AppId 16 gives "forums" and AppId 60 gives "forum60".
                IndexingServices.Add(key, new ForumIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("forum{0}", AppId == 16 ? "s" : key), app.ParentSiteID, AppId));
            }

            // The id must belong to a forum app, otherwise the cast fails.
            return (IForumIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// Same pattern for graphic apps.
        /// </summary>
        private IGraphicAppIndexingService GetGraphicAppIndexingService(int AppId)
        {
            //Find parent site of the graphic app
            var find = new FindApplication(Repository, AppId);
            find.execute();
            var app = find.Result();
            var key = AppId.ToString();

            if (!IndexingServices.ContainsKey(key))
            {
                // Example: AppId 23 gives "graphicapps" and AppId 70 gives "graphicapp70".
                IndexingServices.Add(key, new GraphicAppIndexingService(this.Repository, this.Logger, String.Format("graphicapp{0}", AppId == 23 ? "s" : key), app.ParentSiteID, AppId));
            }

            return (IGraphicAppIndexingService)IndexingServices[key];
        }

        private IJobIndexingService GetJobIndexingService()
        {
            //AppID 8 is the Jobs key id because there is only one instance of this service.
            var key = "8";

            // Registered under the fixed key "8" with the fixed index name "jobs".
            if (!IndexingServices.ContainsKey(key))
            {
                IndexingServices.Add(key, new JobIndexingService(this.Repository, this.Logger, "jobs"));
            }

            return (IJobIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// Same pattern for libraries: the application supplies ParentSiteID for the new service.
        /// </summary>
        private ILibraryIndexingService GetLibraryIndexingService(int AppId)
        {
            //Find parent site of the library
            var find = new FindApplication(Repository, AppId);
            find.execute();
            var app = find.Result();
            var key = AppId.ToString();
            
            if (!IndexingServices.ContainsKey(key))
            {
                // AppId 12 gives "libraries", any other id "library" plus the id, for example
                // "library55".
                IndexingServices.Add(key, new LibraryIndexingService(this.Repository, this.Logger, AppId == 12 ? "libraries" : String.Format("library{0}", key), app.ParentSiteID, AppId));
            }

            // The cast fails if this id was registered as another service type.
            return (ILibraryIndexingService)IndexingServices[key];
        }

        //AppID 17 is the Marketplace key id because there is only one instance of this service.
        private IMarketplaceIndexingService GetMarketplaceIndexingService()
        {
            // Fixed key, so all marketplace calls share one service writing to "marketplaces".
            var key = "17";

            if (!IndexingServices.ContainsKey(key))
            {
                IndexingServices.Add(key, new MarketplaceIndexingService(this.Repository, this.Logger, "marketplaces"));
            }

            return (IMarketplaceIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// Returns the "pages" entry the constructor registers, adding it only if it is missing.
        /// </summary>
        private IPageIndexingService GetPageIndexingService()
        {
            var key = "pages";

            if (!IndexingServices.ContainsKey(key))
            {
                IndexingServices.Add(key, new PageIndexingService(this.Repository, this.Logger, key));
            }

            return (IPageIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// Returns the "sites" entry the constructor registers, adding it only if it is missing.
        /// </summary>
        private ISiteIndexingService GetSiteIndexingService()
        {
            var key = "sites";

            if (!IndexingServices.ContainsKey(key))
            {
                IndexingServices.Add(key, new SiteIndexingService(this.Repository, this.Logger, key));
            }

            return (ISiteIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// Same pattern for support desks: load the application, register if missing, then cast.
        /// </summary>
        private ISupportDeskIndexingService GetSupportDeskIndexingService(int AppId)
        {
            //Find parent site of the ticket
            var find = new FindApplication(Repository, AppId);
            find.execute();
            var app = find.Result();
            var key = AppId.ToString();
            
            if (!IndexingServices.ContainsKey(key))
            {
                // Example: AppId 27 gives "sdforms" and AppId 80 gives "sdforms80".
                IndexingServices.Add(key, new SupportDeskIndexingService(this.Repository, this.Logger, String.Format("sdforms{0}", AppId == 27 ? "" : key), app.ParentSiteID, AppId));
            }

            return (ISupportDeskIndexingService)IndexingServices[key];
        }

        /// <summary>
        /// Same pattern for training calendars.
        /// </summary>
        private ITrainingCalendarIndexingService GetTrainingCalendarIndexingService(int AppId)
        {
            //Find parent site of the training calendar
            var find = new FindApplication(Repository, AppId);
            find.execute();
            var app = find.Result();
            var key = AppId.ToString();

            if (!IndexingServices.ContainsKey(key))
            {
                // Example: AppId 10 gives "trainingcalendars" and AppId 40 gives
                // "trainingcalendar40".
                IndexingServices.Add(key, new TrainingCalendarIndexingService(this.Repository, this.Logger, new AppSettingService(this.Repository), String.Format("trainingcalendar{0}", AppId == 10 ? "s" : key), app.ParentSiteID, AppId));
            }

            // The cast throws if this id was cached as a different kind of service.
            return (ITrainingCalendarIndexingService)IndexingServices[key];
        }
    }
}
