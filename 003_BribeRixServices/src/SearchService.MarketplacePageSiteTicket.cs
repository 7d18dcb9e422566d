/*
 * Builds and runs Elasticsearch queries through NEST for marketplaces, pages, sites and tickets,
 * as one part of SearchService. Each public entry point runs either a filtered match-all or a
 * free-text search. The target is a fixed index ("marketplaces", "pages", "sites") or a ticket
 * index named from AppId. The raw ISearchResponse then goes, with the query text and paging, to
 * the matching response builder. All paths except MatchAllSite build a list of must clauses that
 * starts with the DateScoreQuery clause and adds optional SearchFilter clauses. Paging is 1-based
 * throughout, with the offset computed as (page - 1) * pageSize.
 */
using BribeRix.Models;
using Newtonsoft.Json;
using Nest;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BribeRix.Services
{
    public partial class SearchService : ISearchService
    {
        /// <summary>
        /// Browses marketplaces without search text. The must list always holds the DateScoreQuery
        /// clause, so the bool query is never empty even when the filter adds nothing.
        /// </summary>
        private ISearchResponse<Marketplace> FilteredMatchAllMarketplace(SearchFilter filter, int page, int pageSize)
        {
            // Converts the 1-based page to a hit offset. For example, page 3 with pageSize 20
            // gives from = 40, and page 1 gives 0.
            var from = (page - 1) * pageSize;

            // Built before the HasValue check. When Author is null, its ToString is an empty
            // string, but the clause is only added when a value exists.
            var authorSearchContainer = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            var mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Author.HasValue)
                mustQueryContainerList.Add(authorSearchContainer);

            // Tags are joined with spaces into one match query, so ["a", "b"] becomes "a b". Under
            // match's default OR operator, a document carrying any one of the tags matches.
            if (filter.Tags != null && filter.Tags.Length > 0)
                mustQueryContainerList.Add(new MatchQuery
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });

            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            // Score decides the order first. Timestamp, newest first, only breaks ties between
            // equal scores.
            var sortDescriptor = new SortDescriptor<Marketplace>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // Every matching field is highlighted, with hits wrapped in <b>…</b> for display.
            return EsClient.Search<Marketplace>(s =>
                s.Index("marketplaces").Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
                    )).Sort(d => sortDescriptor)
                    .Highlight(h => h
                .PreTags("<b>")
                .PostTags("</b>")
                .Fields(
                    f => f.Field("*"))
                ).From(from).Size(pageSize)
            );
        }

        /// <summary>
        /// Runs the filtered text search and passes filter, raw response, query and paging to
        /// MarketplaceSearchResponse.
        /// </summary>
        public SearchResponse SearchMarketplace(string query, SearchFilter filter, int page, int pageSize)
        {
            var response = FilteredSearchMarketplace(query, filter, page, pageSize);
            return MarketplaceSearchResponse(filter, response, query, page, pageSize);
        }

        /// <summary>
        /// query must be non-null, because StartsWith is called on it directly.
        /// </summary>
        private ISearchResponse<Marketplace> FilteredSearchMarketplace(string query, SearchFilter filter, int page, int pageSize)
        {
            var textQueryType = TextQueryType.BestFields;
            // A query wrapped in double quotes switches the main clause to phrase matching. A lone
            // "\"" both starts and ends with a quote, so it also counts.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                textQueryType = TextQueryType.Phrase;
            }

            var from = (page - 1) * pageSize;

            // The three search fields carry separate boosts from the class constants. The same set
            // is reused by all three multi-match clauses below.
            var fields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST);
            var authorSearchContainer = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            // The main text clause, boosted by MAINQUERYBOOST. It uses phrase or best_fields
            // depending on the quote check.
            var searchContainer = new MultiMatchQuery
            {
                Fields = fields,
                Type = textQueryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            // A cross_fields clause that treats the three fields as one combined field. It is
            // required only for unquoted queries.
            var searchContainer1 = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query

            };

            // Sent as a should clause next to the must list. It never filters anything out; it
            // only raises the score of documents where a single field holds every query term.
            var searchContainer2 = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            var mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(searchContainer);
            mustQueryContainerList.Add(DateScoreQuery());
            // For a phrase query, adding the cross_fields must clause would let loose term matches
            // count alongside the phrase. It is therefore left out.
            if (textQueryType != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(searchContainer1);
            }
            if (filter.Author.HasValue)
                mustQueryContainerList.Add(authorSearchContainer);

            if (filter.Tags != null && filter.Tags.Length > 0)
                mustQueryContainerList.Add(new MatchQuery
                {
                Field = "tags",
                Query = string.Join(" ", filter.Tags) });
            
            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            var sortDescriptor = new SortDescriptor<Marketplace>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // Must clauses decide which documents match. The should clause only reorders them
            // through _score, which the sort uses first.
            return EsClient.Search<Marketplace>(s =>
                s.Index("marketplaces").Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
                        .Should(searchContainer2)
                        )).Sort(d => sortDescriptor)
                    .Highlight(h => h
                .PreTags("<b>")
                .PostTags("</b>")
                .Fields(
                    f => f.Field("*"))
                ).From(from).Size(pageSize)
            );
        }

        /// <summary>
        /// Browses pages with the same filters as marketplaces, plus a parent-site restriction. The
        /// request asks for no highlighting, and an empty query string goes to PageSearchResponse.
        /// </summary>
        public SearchResponse MatchAllPage(SearchFilter filter, int page, int pageSize)
        {
            // Restricts results to pages whose parentSiteID matches the filter's site. It is added
            // only when Site has a value.
            var parentIdPageSearchContainer = new MatchQuery
            {
                Field = "parentSiteID",
                Query = filter.Site.ToString()
            };

            var authorSearchContainer = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            var mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Site.HasValue)
                mustQueryContainerList.Add(parentIdPageSearchContainer);

            if (filter.Author.HasValue)
                mustQueryContainerList.Add(authorSearchContainer);

            if (filter.Tags != null && filter.Tags.Length > 0)
                mustQueryContainerList.Add(new MatchQuery
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });

            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            var sortDescriptor = new SortDescriptor<Models.Page>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // The offset is computed inline with the same (page - 1) * pageSize rule.
            var response = EsClient.Search<Models.Page>(s =>
                s.Index("pages").Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
                        )).Sort(d => sortDescriptor)
                        .From((page - 1) * pageSize).Size(pageSize)
            );

            return PageSearchResponse(response, "" , page, pageSize);
        }

        /// <summary>
        /// Page text search. It follows the same clause layout as the marketplace search, adds the
        /// parent-site filter and queries the "pages" index.
        /// </summary>
        public SearchResponse SearchPage(string query, SearchFilter filter, int page, int pageSize)
        {
            var textQueryType = TextQueryType.BestFields;
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                textQueryType = TextQueryType.Phrase;
            }

            var from = (page - 1) * pageSize;

            var fields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST);
            var parentIdPageSearchContainer = new MatchQuery
            {
                Field = "parentSiteID",
                Query = filter.Site.ToString()
            };

            var authorSearchContainer = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            var searchContainer = new MultiMatchQuery
            {
                Fields = fields,
                Type = textQueryType,
                Query = query,
                Boost = MAINQUERYBOOST,
            };

            var searchContainer1 = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            var searchContainer2 = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            var mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(searchContainer);
            mustQueryContainerList.Add(DateScoreQuery());
            // Phrase queries skip the cross_fields must clause, for the same reason as in the
            // marketplace search.
            if (textQueryType != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(searchContainer1);
            }
            if (filter.Site.HasValue)
                mustQueryContainerList.Add(parentIdPageSearchContainer);

            if (filter.Author.HasValue)
                mustQueryContainerList.Add(authorSearchContainer);

            if (filter.Tags != null && filter.Tags.Length > 0)
                mustQueryContainerList.Add(new MatchQuery
                {
                Field = "tags",
                Query = string.Join(" ", filter.Tags) });
            
            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            var sortDescriptor = new SortDescriptor<Models.Page>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            var response = EsClient.Search<Models.Page>(s =>
                s.Index("pages").Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
                        .Should(searchContainer2)
                        )).Sort(d => sortDescriptor)
                    .Highlight(h => h
                .PreTags("<b>")
                .PostTags("</b>")
                .Fields(
                    f => f.Field("*"))
                ).From(from).Size(pageSize)
            );
            // The original query text, quotes included, goes to the response builder.
            return PageSearchResponse(response, query, page, pageSize);
        }

        /// <summary>
        /// Lists sites with a plain match_all and no DateScoreQuery clause, filter or explicit
        /// sort.
        /// </summary>
        public SearchResponse MatchAllSite(int page, int pageSize)
        {
            var responsesite = EsClient.Search<Site>(s => s.Index("sites").Query(q => q
            .MatchAll())
            .From((page - 1) * pageSize).Size(pageSize)
        );
            return SiteSearchResponse(responsesite, "", page, pageSize);
        }

        /// <summary>
        /// Site text search. It takes no SearchFilter and searches only the primary field.
        /// </summary>
        public SearchResponse SearchSite(string query, int page, int pageSize)
        {
            var textQueryType = TextQueryType.BestFields;
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                textQueryType = TextQueryType.Phrase;
            }

            var from = (page - 1) * pageSize;

            // The cast turns a single Field into the Fields type that MultiMatchQuery expects,
            // since no .And chain is present to produce it.
            var fields = (Fields)new Field("_primarySearch", PRIMARYBOOST) ;

            var searchContainer = new MultiMatchQuery
            {
                Fields = fields,
                Type = textQueryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            var searchContainer1 = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            var mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(searchContainer);
            mustQueryContainerList.Add(DateScoreQuery());
            // As elsewhere, cross_fields is required only for unquoted queries. Here it spans just
            // one field.
            if (textQueryType != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(searchContainer1);
            }

            // No Sort is set, so hits come back in Elasticsearch's default order by score. There
            // is also no should clause, unlike the page and marketplace searches.
            var response = EsClient.Search<Site>(s =>
                s.Index("sites").Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
                        )).Highlight(h => h
                .PreTags("<b>")
                .PostTags("</b>")
                .Fields(
                    f => f.Field("*"))
                ).From(from).Size(pageSize)
            );
            return SiteSearchResponse(response, query, page, pageSize);
        }

        /// <summary>
        /// Lists tickets for an app in the same filtered match-all form as marketplaces. Results go
        /// to TicketSearchResponse with an empty query string.
        /// </summary>
        public SearchResponse MatchAllTicket(int AppId, SearchFilter filter, int page, int pageSize)
        {
            // The index name is "sdforms" plus the AppId. AppId 27 is the one exception and maps
            // to plain "sdforms", while AppId 5 gives "sdforms5".
            var indexName = $"sdforms{(AppId == 27 ? "" : AppId.ToString())}";
            var response = FilteredMatchAllTicket(indexName, filter, page, pageSize);
            return TicketSearchResponse(filter, response, "", page, pageSize);
        }

        /// <summary>
        /// Works like FilteredMatchAllMarketplace but targets the given ticket index.
        /// </summary>
        private ISearchResponse<Ticket> FilteredMatchAllTicket(string indexName, SearchFilter filter, int page, int pageSize)
        {
            var from = (page - 1) * pageSize;

            var authorSearchContainer = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            // The clause order matches the marketplace browse: DateScoreQuery first, then author,
            // tags and time when present.
            var mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Author.HasValue)
                mustQueryContainerList.Add(authorSearchContainer);

            if (filter.Tags != null && filter.Tags.Length > 0)
                mustQueryContainerList.Add(new MatchQuery
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });

            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            var sortDescriptor = new SortDescriptor<Ticket>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // The index comes from the caller rather than a fixed name, so the same builder serves
            // every app's ticket index.
            return EsClient.Search<Ticket>(s =>
                s.Index(indexName)
                .Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
                        )).Sort(d => sortDescriptor)
                    .Highlight(h => h
                .PreTags("<b>")
                .PostTags("</b>")
                .Fields(
                    f => f.Field("*"))
                ).From(from).Size(pageSize)
            );
        }

        /// <summary>
        /// Text search over tickets. It resolves the index name the same way as MatchAllTicket,
        /// then passes the raw response and query to TicketSearchResponse.
        /// </summary>
        public SearchResponse SearchTicket(int AppId, string query, SearchFilter filter, int page, int pageSize)
        {
            // This must stay in step with the naming rule in MatchAllTicket, or browsing and
            // searching would hit different indexes for the same app.
            var indexName = $"sdforms{(AppId == 27 ? "" : AppId.ToString())}";
            var response = FilteredSearchTicket(indexName, query, filter, page, pageSize);
            return TicketSearchResponse(filter, response, query, page, pageSize);
        }
        
    }
}
