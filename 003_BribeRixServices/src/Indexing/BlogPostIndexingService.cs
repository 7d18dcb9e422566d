/*
 * Keeps an Elasticsearch index of blog posts for one application and site in step with the
 * repository. Before indexing, each post gets the app and site ids, a breadcrumb of site and
 * application links, completion suggestions, tag ids and three search fields; the same steps are
 * repeated in BulkIndexAll, BulkIndexBlogPosts and IndexBlogPost. BulkIndexAll rebuilds the whole
 * index only when the post count or ETag differs from the last stored task history, or when the
 * task forces it, and then records a new history entry. The constructor makes sure the index
 * exists with its analyzer and mappings before any other call is made.
 */
using BribeRix.Database;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Blogs;
using BribeRix.Database.Command.Tags;
using BribeRix.Models;
using Serilog;
using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Autofac.Extras.DynamicProxy;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Autofac DynamicProxy routes calls on proxied instances of this service through
    /// InvocationLogger.
    /// </summary>
    [Intercept(typeof(Interceptors.InvocationLogger))]
    public class BlogPostIndexingService : BaseIndexingService, IBulkIndexingService, IBlogPostIndexingService
    {
        /// <summary>
        /// Site id written onto every indexed post as ParentSiteID.
        /// </summary>
        protected int SiteId;
        /// <summary>
        /// Application id used to list posts, tags and history from the repository, and written
        /// onto each post.
        /// </summary>
        protected int AppId;

        public BlogPostIndexingService(IRepository repository, ILogger logger, string indexName, int siteId, int appId)
        {
            Repository = repository;
            Logger = logger;
            IndexName = indexName;
            AppId = appId;
            SiteId = siteId;
            Uri uri = new Uri("http://localhost:9200");
            // The default mapping sends BlogPost documents to IndexName, which IndexBlogPost
            // relies on because it names no index itself.
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(uri), JsonNetSerializer.Default)
               .DefaultMappingFor<BlogPost>(m => m.IndexName(IndexName));
            EsClient = new ElasticClient(settings);
            // Creating the index here puts the mapping and the lowercase_stop analyzer in place
            // before the first index, delete or bulk call.
            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }
        }

        /// <summary>
        /// Returns false both when the listing command fails and when it succeeds with no posts.
        /// </summary>
        public bool HasItems()
        {
            var command = new ListBlogPost(Repository, AppId);
            if (!command.execute())
            {
                return false;
            }
            IEnumerable<BlogPost> posts = command.Result();
            return posts.Count() > 0;
        }

        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListBlogPost(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }
            IEnumerable<BlogPost> posts = command.Result();

            // The ETag is taken before the loop below writes ids and search fields onto the posts.
            var hash = ETag<BlogPost>(posts);
            var totalErrors = 0;
            // The latest history for this AppId supplies the ItemCount and ETag that the condition
            // below compares against.
            FindLastBulkIndexTaskHistoryForAsset historyCommand = new FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);
            historyCommand.execute();
            BulkIndexTaskHistory history = historyCommand.Result();

            // if the counts and etags are the same, do not perform a full index.
            if (history.ItemCount != posts.Count() || history.ETag != hash || task.Force)
            {
                // Dropping and recreating the index means only the posts listed now remain as
                // documents, and the CreateIndex mapping is applied fresh.
                if (IndexExists(IndexName))
                {
                    EsClient.Indices.Delete(IndexName);
                }
                CreateIndex(IndexName);

                var bulkIndexer = new BulkDescriptor();

                foreach (BlogPost post in posts)
                {
                    try
                    {
                        // If any enrichment step throws, for example a repository lookup in
                        // BuildBreadcrumb or BuildTags, the post is counted as an error and never
                        // added to the bulk request.
                        post.AppId = AppId;
                        post.ParentSiteID = SiteId;
                        post.Breadcrumb = BuildBreadcrumb(post);
                        post.Suggest = BuildSuggest(post);
                        post.Tags = BuildTags(post);

                        // _primarySearch always holds the title, while _secondarySearch is set
                        // only when the description has non-whitespace text.
                        post._primarySearch = post.Title;
                        if (!string.IsNullOrWhiteSpace(post.Description))
                        {
                            post._secondarySearch = post.Description;
                        }
                        // FileName and PostBody are joined with one space, so "a.md" and "Hello"
                        // give "a.md Hello".
                        string[] regularFields = new string[] { post.FileName, post.PostBody };
                        post._regularSearch = String.Join(" ", regularFields);

                        bulkIndexer.Index<BlogPost>(i => i
                            .Document(post)
                            .Id(post.Id)
                            .Index(IndexName)
                        );
                    }
                    catch (Exception ex)
                    {
                        totalErrors++;
                        Logger.Error("Blogpost bulk index all error for app id: " + post.AppId + " and item id: " + post.Id + ": " + ex.Message + ex.StackTrace);
                    }
                }
                // With 10 listed posts and 2 enrichment failures, 8 are recorded as indexed;
                // failures reported by Elasticsearch are not subtracted and show up only in the
                // errors text.
                var totalIndexed = posts.Count() - totalErrors;

                // do nothing if there is no work to do.
                var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;
                var errors = "";
                BulkResponse response = null;
                // When the list is empty or every post failed, no request is sent and null is
                // returned, but a history entry is still written.
                if (operationsCount > 0)
                {
                    response = await EsClient.BulkAsync(bulkIndexer);
                    errors = response.IsValid ? "" : response.DebugInformation;
                }

                // add total errors and etag to task history
                AddBulkIndexTaskHistory addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
                // Writing history after every rebuild is what lets the next call skip the work
                // when the count and ETag match.
                addHistory.execute();

                return response;
            }
            // Reached only when the stored count and ETag both match and the task is not forced.
            return null;
        }

        /// <summary>
        /// Deletes each listed post by id in one bulk request and then drops the whole index; the
        /// bulk delete response is returned, not the index deletion. The index stays absent until
        /// the constructor or BulkIndexAll creates it again.
        /// </summary>
        public async System.Threading.Tasks.Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListBlogPost(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }
            IEnumerable<BlogPost> posts = command.Result();

            var bulkIndexer = new BulkDescriptor();
            foreach (BlogPost post in posts)
            {
                bulkIndexer.Delete<BlogPost>(i => i
                   .Document(post)
                   .Id(post.Id)
                   .Index(IndexName)
               );
            }
            var response = await EsClient.BulkAsync(bulkIndexer);
            var deleteIndex = await DeleteIndex(IndexName);
            return response;
        }
        /// <summary>
        /// Unlike BulkIndexAll, this neither rebuilds the index nor records history: it adds or
        /// overwrites the given posts by id, logs and skips any post that fails enrichment, and
        /// returns null when none remain.
        /// </summary>
        public async Task<BulkResponse> BulkIndexBlogPosts(IEnumerable<BlogPost> posts)
        {
            var bulkIndexer = new BulkDescriptor();

            foreach (BlogPost post in posts)
            {

                try
                {
                    post.AppId = AppId;
                    post.ParentSiteID = SiteId;
                    post.Breadcrumb = BuildBreadcrumb(post);
                    post.Suggest = BuildSuggest(post);
                    post.Tags = BuildTags(post);

                    post._primarySearch = post.Title;
                    if (!string.IsNullOrWhiteSpace(post.Description))
                    {
                        post._secondarySearch = post.Description;
                    }
                    string[] regularFields = new string[] { post.FileName, post.PostBody };
                    post._regularSearch = String.Join(" ", regularFields);

                    bulkIndexer.Index<BlogPost>(i => i
                        .Document(post)
                        .Id(post.Id)
                        .Index(IndexName)
                    );
                }
                catch (Exception ex)
                {
                    Logger.Error("Blogpost bulk index error for app id: " + post.AppId + " and item id: " + post.Id + ": " + ex.Message + ex.StackTrace);
                }

            }

            // do nothing if there is no work to do.
            var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;
            if (operationsCount > 0)
            {
                return await EsClient.BulkAsync(bulkIndexer);
            }
            return null;
        }

        /// <summary>
        /// Enrichment errors are only logged, and the post is still sent with whatever fields were
        /// set before the failure.
        /// </summary>
        public async Task<IndexResponse> IndexBlogPost(BlogPost app)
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
                string[] regularFields = new string[] { app.FileName, app.PostBody };
                app._regularSearch = String.Join(" ", regularFields);
            }
            catch (Exception e)
            {
                Logger.Error("Blogpost individual indexing error for app id: " + app.AppId + " and item id: " + app.Id + ": " + e.Message + e.StackTrace);
            }
            return await EsClient.IndexDocumentAsync(app);
        }

        public async Task<DeleteResponse> DeleteBlogPost(BlogPost app)
        {
            // Checking existence first lets a missing document give null instead of a not-found
            // delete response.
            var response = await EsClient.DocumentExistsAsync<BlogPost>(new DocumentPath<BlogPost>(app.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync<BlogPost>(new DocumentPath<BlogPost>(app.Id)
                .Index(IndexName));
            }
            return null;
        }

        /// <summary>
        /// Deletes documents by id only and keeps the index, unlike BulkDeleteAll.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteBlogPosts(IEnumerable<BlogPost> posts)
        {
            var bulkIndexer = new BulkDescriptor();
            foreach (BlogPost post in posts)
            {
                bulkIndexer.Delete<BlogPost>(i => i
                   .Document(post)
                   .Id(post.Id)
                   .Index(IndexName)
               );
            }
            return await EsClient.BulkAsync(bulkIndexer);
        }

        /// <summary>
        /// Builds a single-shard index with zero replicas. Its default BM25 similarity sets B to 0,
        /// so field length does not affect scores, and lowercase_stop is the standard analyzer with
        /// the English stop word list. The three search fields use that analyzer, Suggest is a
        /// completion field and everything else comes from AutoMap. The blogpost alias is added,
        /// and the return value is an existence check on the index rather than the create response.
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
            var client = EsClient;
            client.Indices.Create(name, c => c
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
                .Analysis(a => a
                    .Analyzers(ad => ad
                        .Standard("lowercase_stop", st => st
                            .StopWords("_english_")
                        )
                    )
                )
                )
                .Mappings(m => m
                     .Map<BlogPost>(mp => mp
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
                .Aliases(a => a.Alias("blogpost"))
            );
            return IndexExists(name);
        }

        protected async Task<DeleteIndexResponse> DeleteIndex(string name)
        {
            return await EsClient.Indices.DeleteAsync(name);
        }

        /// <summary>
        /// Makes two repository lookups per post, first the application by AppId and then its
        /// parent site, so the breadcrumb depends only on AppId. The path has two entries, site
        /// first and application second: site 5 titled S gives (S, /Site/view.cfm?siteID=5), and an
        /// app with Link /blog and Id 7 gives (its title, /blog?appID=7).
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(BlogPost app)
        {
            Breadcrumb breadcrumb = new Breadcrumb();
            breadcrumb.Path = new List<KeyValuePair<string, string>>();

            FindApplication fapp = new FindApplication(Repository, AppId);
            fapp.execute();
            Application appModel = fapp.Result();

            FindSite fsite = new FindSite(Repository, appModel.ParentSiteID);
            fsite.execute();
            Site siteModel = fsite.Result();

            breadcrumb.Path.Add(new KeyValuePair<string, string>(siteModel.Title, String.Format("/Site/view.cfm?siteID={0}", siteModel.Id)));
            string appLink = appModel.Link + "?appID={0}";
            breadcrumb.Path.Add(new KeyValuePair<string, string>(appModel.Title, String.Format(appLink, appModel.Id)));

            return breadcrumb;
        }

        /// <summary>
        /// The completion inputs are the title, plus the description only when it has
        /// non-whitespace text; title "Intro" with a blank description gives a single input.
        /// </summary>
        protected CompletionField BuildSuggest(BlogPost app)
        {
            List<string> list = new List<string>()
            {
               app.Title
            };
            if (!string.IsNullOrWhiteSpace(app.Description))
            {
                list.Add(app.Description);
            }
            return new CompletionField
            {
                Input = list.ToArray()
            };
        }

        /// <summary>
        /// Tags are stored as their numeric TagID turned into strings, not by name, so a post with
        /// tag ids 3 and 9 yields ["3", "9"].
        /// </summary>
        protected string[] BuildTags(BlogPost app)
        {
            List<string> tagList = new List<string>();
            ListTags command = new ListTags(Repository, AppId, app.Id);
            command.execute();
            IEnumerable<Tag> tags = command.Result();
            foreach (var tag in tags)
            {
                tagList.Add(tag.TagID.ToString());
            }
            return tagList.ToArray();
        }
    }
}
