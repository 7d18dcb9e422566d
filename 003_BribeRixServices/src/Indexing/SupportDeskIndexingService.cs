/*
 * Keeps a per-application Elasticsearch index of support-desk tickets, with each instance bound to
 * one site id, one application id and one index name. BulkIndexAll compares the current ticket
 * list with the last bulk history entry for the application by count and ETag, and rebuilds only
 * when they differ or the task is forced, recording a new history row after each rebuild. Before a
 * ticket is indexed, in bulk or alone, it is stamped with both ids and given a breadcrumb,
 * completion input, tag ids and search-field copies. The breadcrumb and tag builders each query
 * the repository, so every ticket costs extra database calls.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Tags;
using BribeRix.Database.Command.Tickets;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using Nest;
using Elasticsearch.Net;
using Nest.JsonNetSerializer;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    [Intercept(typeof(InvocationLogger))]
    public class SupportDeskIndexingService : BaseIndexingService, IBulkIndexingService, ISupportDeskIndexingService
    {
        /// <summary>
        /// Set once in the constructor and written onto every indexed ticket; AppId also picks the
        /// tickets, history and tags read from the repository.
        /// </summary>
        protected int SiteId;
        protected int AppId;

        public SupportDeskIndexingService(IRepository repository, ILogger logger, string indexName, int siteId, int appId)
        {
            Repository = repository;
            Logger = logger;
            IndexName = indexName;
            AppId = appId;
            SiteId = siteId;

            var uri = new Uri("http://localhost:9200");
            // The default mapping for Ticket sends IndexDocumentAsync in IndexTicket to this
            // instance's index.
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(uri), JsonNetSerializer.Default)
                .DefaultMappingFor<Ticket>(m => m
                    .IndexName(IndexName)
                );
            EsClient = new ElasticClient(settings);

            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }
        }

        /// <inheritdoc />
        public bool HasItems()
        {
            // Counts only the tickets of this instance's application; a failed query gives false,
            // the same answer as having none.
            var command = new ListTicket(Repository, AppId);
            if (!command.execute())
            {
                return false;
            }

            var tickets = command.Result();
            var count = tickets.Count();

            return count > 0;
        }

        /// <inheritdoc />
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListTicket(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }

            var tickets = command.Result();
            var totalErrors = 0;
            // The ETag of the ticket list is stored with each history row so that a later run can
            // tell whether the content changed even when the count stays the same.
            var hash = this.ETag(tickets);

            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);
            historyCommand.execute();
            var history = historyCommand.Result();

            // Example: last history shows 10 items and 11 tickets now exist, so the index is
            // rebuilt; with 10 tickets, a matching ETag and Force false, the method returns null
            // and writes no history.
            if (history.ItemCount != tickets.Count() || history.ETag != hash || task.Force)
            {
                if (IndexExists(IndexName))
                {
                    EsClient.Indices.Delete(IndexName);
                }
                CreateIndex(IndexName);

                var bulkIndexer = new BulkDescriptor();
                // The per-ticket try means a ticket whose breadcrumb, tags or suggest input fails
                // is counted in totalErrors and skipped, while the rest are still batched.
                foreach (var ticket in tickets)
                {
                    try
                    {
                        ticket.AppId = AppId;
                        ticket.ParentSiteID = SiteId;
                        ticket.Breadcrumb = BuildBreadcrumb(ticket);
                        ticket.Suggest = BuildSuggest(ticket);
                        ticket.Tags = BuildTags(ticket);
                        ticket._primarySearch = ticket.Title;

                        if (!string.IsNullOrWhiteSpace(ticket.Description))
                        {
                            ticket._secondarySearch = ticket.Description;
                        }

                        bulkIndexer.Index<Ticket>(i => i
                            .Document(ticket)
                            .Id(ticket.Id)
                            .Index(IndexName)
                        );
                    }
                    catch (Exception e)
                    {
                        totalErrors++;
                        Logger.Error($"Support Desk bulk index all error for app id: {ticket.AppId} and item id: {ticket.Id}: {e.Message}{e.StackTrace}");
                    }
                }

                // Counts tickets that reached the batch, not what Elasticsearch accepted: 12
                // tickets with 2 build errors gives 10, even if the bulk response later reports
                // failed items.
                var totalIndexed = tickets.Count() - totalErrors;

                var operationsCount = ((IBulkRequest)bulkIndexer).Operations.Count();
                var errors = "";
                var response = default(BulkResponse);

                // With nothing to send, response stays null and errors stays empty, yet a history
                // row is still written below.
                if (operationsCount > 0)
                {
                    response = await EsClient.BulkAsync(bulkIndexer);
                    // On an invalid bulk response its debug text is kept so that it can be stored
                    // in the history row.
                    errors = response.IsValid ? "" : response.DebugInformation;
                }

                // This row becomes the baseline that the next BulkIndexAll compares against by
                // item count and ETag.
                var addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, totalIndexed, hash, errors, totalErrors);
                addHistory.execute();

                return response;
            }

            return null;
        }

        /// <inheritdoc />
        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListTicket(Repository, AppId);
            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }

            var tickets = command.Result();

            var bulkIndexer = new BulkDescriptor();
            foreach (var ticket in tickets)
            {
                // Deletes this application's tickets one by one; the whole index is then dropped
                // as well.
                bulkIndexer.Delete<Ticket>(i => i
                    .Document(ticket)
                    .Id(ticket.Id)
                    .Index(IndexName)
                );
            }

            var response = await EsClient.BulkAsync(bulkIndexer);

            // The index is removed after the bulk delete, and the method returns the bulk
            // response; a later IndexTicket on this instance would find no index until one is
            // created again.
            var deleteIndex = await DeleteIndex(IndexName);

            return response;
        }

        /// <inheritdoc />
        public async Task<IndexResponse> IndexTicket(Ticket ticket)
        {
            // The same enrichment as the bulk path, but if a step throws, the ticket is still sent
            // with the fields set before the failure.
            try
            {
                ticket.AppId = AppId;
                ticket.ParentSiteID = SiteId;
                ticket.Breadcrumb = BuildBreadcrumb(ticket);
                ticket.Suggest = BuildSuggest(ticket);
                ticket.Tags = BuildTags(ticket);
                ticket._primarySearch = ticket.Title;

                if (!string.IsNullOrWhiteSpace(ticket.Description))
                {
                    ticket._secondarySearch = ticket.Description;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Support Desk individual indexing error for app id: {ticket.AppId} and item id: {ticket.Id}: {e.Message}{e.StackTrace}");
            }

            return await EsClient.IndexDocumentAsync(ticket);
        }

        /// <inheritdoc />
        public async Task<DeleteResponse> DeleteTicket(Ticket ticket)
        {
            // The existence check turns a delete of a missing ticket into a null result instead of
            // a not-found response.
            var exists = await EsClient.DocumentExistsAsync(DocumentPath<Ticket>.Id(ticket.Id).Index(IndexName));
            if (exists.Exists)
            {
                return await EsClient.DeleteAsync(DocumentPath<Ticket>.Id(ticket.Id).Index(IndexName));
            }

            return null;
        }

        /// <inheritdoc />
        protected bool CreateIndex(string name)
        {
            var indexSettings = new IndexSettings
            {
                NumberOfReplicas = 0,
                NumberOfShards = 1
            };
            var indexConfig = new IndexState()
            {
                Settings = indexSettings
            };
            // Matches the site index except for a third analysed field, _regularSearch, and the
            // alias "ticket" added on creation.
            EsClient.Indices.Create(name, c => c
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
                    .Map<Ticket>(mp => mp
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
                    .Alias("ticket")
                )
            );

            return IndexExists(name);
        }

        /// <summary>
        /// Delete an index by name
        /// </summary>
        /// <param name="name">The name of the index to delete</param>
        protected async Task<DeleteIndexResponse> DeleteIndex(string name)
        {
            return await EsClient.Indices.DeleteAsync(name);
        }

        /// <summary>
        /// Build the breadcrumb for a ticket
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(Ticket ticket)
        {
            var breadcrumb = new Breadcrumb
            {
                Path = new List<KeyValuePair<string,string>>()
            };
            // Looks up the application each time, then its parent site, so each ticket costs two
            // extra queries.
            var appCommand = new FindApplication(Repository, AppId);
            appCommand.execute();
            var app = appCommand.Result();

            var siteCommand = new FindSite(Repository, app.ParentSiteID);
            siteCommand.execute();
            var site = siteCommand.Result();
            // The first crumb is the site title linked to the site view page with the site id.
            breadcrumb.Path.Add(new KeyValuePair<string, string>(site.Title, string.Format("/Site/view.cfm?siteID={0}", site.Id)));

            // The application's own link gets an appID query parameter, which Format fills with
            // the application id to make the second crumb.
            var appLink = app.Link + "?appID={0}";
            breadcrumb.Path.Add(new KeyValuePair<string, string>(app.Title, string.Format(appLink, app.Id)));

            return breadcrumb;
        }

        /// <summary>
        /// Build the suggest field for the Elasticsearch 'suggest' field type. This is a separate field that is used only for autocomplete
        /// or suggest search features.
        /// </summary>
        /// <param name="app">Ticket to build the suggest field for</param>
        protected CompletionField BuildSuggest(Ticket app)
        {
            // Example: Title "Login fails" with an empty description gives the single input
            // ["Login fails"].
            var inputs = new List<string>
            {
                app.Title
            };

            if (!string.IsNullOrWhiteSpace(app.Description))
            {
                inputs.Add(app.Description);
            }

            return new CompletionField
            {
                Input = inputs.ToArray()
            };
        }

        /// <summary>
        /// Build an array of tags for a ticket
        /// </summary>
        /// <param name="app">ticket to build tags</param>
        protected string[] BuildTags(Ticket app)
        {
            var data = new List<string>();
            // Tags are read per ticket for this application and stored as TagID strings; no tags
            // gives an empty array, not null.
            var command = new ListTags(Repository, AppId, app.Id);
            command.execute();
            var tags = command.Result();
            foreach (var tag in tags)
            {
                data.Add(tag.TagID.ToString());
            }

            return data.ToArray();
        }
    }
}
