/*
 * Keeps an Elasticsearch index of pages in step with the repository. Pages are read through
 * repository command objects and given a breadcrumb trail, completion inputs, tag ids, and copies
 * of their title, description and content in dedicated search fields before being written. The
 * constructor connects to a single local node and creates the index if it is absent. BulkIndexAll
 * rebuilds the whole index from the repository, while IndexPage and DeletePage handle one page at
 * a time. The enrichment helpers each run further repository commands per page.
 */
using BribeRix.Database;
using BribeRix.Database.Command;
using BribeRix.Database.Command.Pages;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Tags;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac.Extras.DynamicProxy;
using Serilog;
using Nest;
using Nest.JsonNetSerializer;
using Elasticsearch.Net;
using Breadcrumb = BribeRix.Models.Breadcrumb;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Calls that reach this class through an Autofac dynamic proxy pass through InvocationLogger
    /// first.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class PageIndexingService : BaseIndexingService, IBulkIndexingService, IPageIndexingService
    {
        public PageIndexingService(IRepository repository, ILogger logger, string indexName)
        {
            Repository = repository;
            Logger = logger;
            IndexName = indexName;

            var node = new Uri("http://localhost:9200");
            // Mapping Models.Page to IndexName lets IndexDocumentAsync in IndexPage write here
            // without naming an index.
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(node), JsonNetSerializer.Default)
                .DefaultMappingFor<Models.Page>(m => m.IndexName(IndexName));

            EsClient = new ElasticClient(settings);

            // Without this check, a missing index would be created with NEST defaults on the first
            // write, and CreateIndex's analyzer, BM25 settings, completion mapping and "page"
            // alias would not apply.
            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }
        }

        /// <summary>
        /// Returns false both when the listing command fails and when it succeeds with no pages, so
        /// callers cannot tell these cases apart.
        /// </summary>
        public bool HasItems()
        {
            ListPage command = new ListPage(Repository);
            if (!command.execute())
            {
                return false;
            }

            IEnumerable<Models.Page> existingRecords = command.Result();

            return existingRecords.Count() > 0;
        }

        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            ListPage command = new ListPage(Repository);
            if (!command.execute())
            {
                // A failed read throws before the index is touched, so the existing documents
                // survive.
                throw new Exception("BulkIndexAll failed!");
            }
            // Dropping and recreating the index removes documents for pages no longer in the
            // repository and reapplies the mappings. Until the bulk request completes, the index
            // is empty.
            if (IndexExists(IndexName))
            {
                EsClient.Indices.Delete(IndexName);
            }
            CreateIndex(IndexName);

            var pages = command.Result();

            var bulkIndexer = new BulkDescriptor();

            foreach (Models.Page page in pages)
            {
                // A page whose enrichment throws is logged and left out of the batch, and the
                // remaining pages are still queued.
                try
                {
                    page.Breadcrumb = BuildBreadcrumb(page);
                    page.Suggest = BuildSuggest(page);
                    page.Tags = BuildTags(page);

                    // The title is always copied. Description and content are copied only when
                    // non-blank, otherwise the fields keep whatever value the page already had.
                    page._primarySearch = page.Title;

                    if (!string.IsNullOrWhiteSpace(page.Description))
                    {
                        page._secondarySearch = page.Description;
                    }

                    if (!string.IsNullOrWhiteSpace(page.PageContent))
                    {
                        page._regularSearch = page.PageContent;
                    }

                    bulkIndexer.Index<Models.Page>(i => i
                        .Document(page)
                        .Id(page.Id)
                        .Index(IndexName)
                    );
                }
                catch (Exception e)
                {
                    Logger.Error("Page bulk index all error for id: " + page.Id + ": " + e.Message + e.StackTrace);
                }
            }

            // If nothing was queued, because there are no pages or every page failed, null is
            // returned instead of sending an empty bulk request.
            int opertationsCount = ((IBulkRequest)bulkIndexer).Operations.Count;

            if (opertationsCount > 0)
            {
                return await EsClient.BulkAsync(bulkIndexer);                
            }

            return null;
        }

        /// <summary>
        /// Deletes by the ids of pages currently in the repository without dropping the index.
        /// Documents whose pages are already gone from the repository stay indexed.
        /// </summary>
        public async Task<BulkResponse> BulkDeleteAll()
        {
            ListPage command = new ListPage(Repository);
            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }

            var pages = command.Result();

            var bulkIndexer = new BulkDescriptor();

            foreach (Models.Page page in pages)
            {
                bulkIndexer.Delete<Models.Page>(i => i
                    .Document(page)
                    .Id(page.Id)
                    .Index(IndexName));
            }

            return await EsClient.BulkAsync(bulkIndexer);
        }

        /// <summary>
        /// Unlike BulkIndexAll, a failure during enrichment is only logged and the page is still
        /// indexed, possibly without a breadcrumb, suggestions or tags.
        /// </summary>
        public async Task<IndexResponse> IndexPage(Models.Page page)
        {
            try
            {
                page.Breadcrumb = BuildBreadcrumb(page);
                page.Suggest = BuildSuggest(page);
                page.Tags = BuildTags(page);

                page._primarySearch = page.Title;

                if (!string.IsNullOrWhiteSpace(page.Description))
                {
                    page._secondarySearch = page.Description;
                }

                if (!string.IsNullOrWhiteSpace(page.PageContent))
                {
                    page._regularSearch = page.PageContent;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Page individual indexing error for id: " + page.Id + ": " + e.Message + e.StackTrace);
            }

            return await EsClient.IndexDocumentAsync(page);
        }

        public async Task<DeleteResponse> DeletePage(Models.Page app)
        {
            // The existence check makes a missing document yield null instead of a not-found
            // delete response.
            var response = await EsClient.DocumentExistsAsync<Models.Page>(new DocumentPath<Models.Page>(app.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync<Models.Page>(new DocumentPath<Models.Page>(app.Id).Index(IndexName));
            }

            return null;
        }

        /// <summary>
        /// Uses one shard and no replicas. BM25 with b set to 0 turns off length normalisation, so
        /// a term found in long page content scores like one in a short title at equal frequency,
        /// with k1 at 1.2. The "lowercase_stop" analyzer is the standard analyzer with English stop
        /// words, applied to the three search fields. Suggest is mapped as a completion field, and
        /// the index is reachable through the alias "page". The return value comes from re-checking
        /// whether the index exists.
        /// </summary>
        protected bool CreateIndex(string name)
        {
            var settings = new IndexSettings
            {
                NumberOfReplicas = 0,
                NumberOfShards = 1
            };

            var indexConfig = new IndexState
            {
                Settings = settings
            };

            EsClient.Indices.Create(name, c => c            
            .InitializeUsing(indexConfig)
            .Settings(s => s
                          .NumberOfReplicas(settings.NumberOfReplicas)
                          .NumberOfShards(settings.NumberOfShards)
                          .Similarity(sd => sd
                              .BM25("default", bm => bm
                                  .B(0)
                                  .K1(1.2)
                              )
                          )
                          .Analysis(a => a
                              .Analyzers(ad =>
                                  ad.Standard("lowercase_stop", st => st
                                      .StopWords("_english_")
                                  )
                              )
                          )
            )
            .Mappings(m => m
                .Map<Models.Page>(mp => mp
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
            .Aliases(a => a.Alias("page"))
        );

            return IndexExists(name);
        }

        /// <summary>
        /// Walks from the page up through its parents, then adds the site. For example, page 7
        /// "Fees" under page 3 "Admissions", which has no parent, in site 2 "Campus", collects
        /// Fees, Admissions, Campus and returns Campus, Admissions, Fees, each linked through
        /// view.cfm.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(Models.Page page)
        {
            var breadcrumb = new Breadcrumb()
            {
                Path = new List<KeyValuePair<string, string>>()
            };

            breadcrumb.Path.Add(new KeyValuePair<string, string>(page.Title, string.Format("/Site/view.cfm?pageID={0}", page.Id)));

            // Stops once the current page has no ParentID, so the loop ends at the topmost
            // ancestor.
            while (page.ParentID != null)
            {
                var parentCommand = new FindPage(Repository, page.ParentID.GetValueOrDefault());
                parentCommand.execute();
                var parentPage = parentCommand.Result();

                if (parentPage != null)
                {
                    breadcrumb.Path.Add(new KeyValuePair<string, string>(parentPage.Title,
                        string.Format("/Site/view.cfm?pageID={0}", parentPage.Id)));
                }

                page = parentPage;
            }

            // The site is taken from the topmost ancestor's ParentSiteID, not from the page being
            // indexed.
            var siteCommand = new FindSite(Repository, page.ParentSiteID);
            siteCommand.execute();
            var site = siteCommand.Result();

            breadcrumb.Path.Add(new KeyValuePair<string, string>(site.Title,
                string.Format("/Site/view.cfm?siteID={0}", site.Id)));

            // Entries were gathered leaf first, so reversing puts the site at the root of the
            // trail.
            breadcrumb.Path.Reverse();

            return breadcrumb;
        }

        /// <summary>
        /// The title is always a completion input. The description is added only when it is
        /// non-blank.
        /// </summary>
        protected CompletionField BuildSuggest(Models.Page page)
        {
            var inputList = new List<string>()
            {
                page.Title
            };

            if (!string.IsNullOrWhiteSpace(page.Description))
            {
                inputList.Add(page.Description);
            }

            return new CompletionField()
            {
                Input = inputList.ToArray()
            };
        }

        /// <summary>
        /// Each tag contributes its TagID as a string, so the index holds tag ids rather than tag
        /// names.
        /// </summary>
        protected string[] BuildTags(Models.Page page)
        {
            var tagList = new List<string>();

            ListTags command = new ListTags(Repository, page.Id, page.Id);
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
