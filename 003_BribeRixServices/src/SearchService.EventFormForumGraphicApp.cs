/*
 * Runs paged Elasticsearch searches over four content kinds (events, forms, forums and graphic
 * apps) and hands each raw hit list to a matching response builder. Each public entry point picks
 * an index name, calls a private method that builds a bool query, and passes the result together
 * with the filter, query text and paging to EventSearchResponse, FormSearchResponse,
 * ForumSearchResponse or GraphicAppSearchResponse. The match-all variants put DateScoreQuery and
 * the filter clauses into the bool query's must list. The text-search variants also add
 * multi-match clauses over the same four boosted fields. All the methods send requests through the
 * shared EsClient and read the boost constants PRIMARYBOOST, SECONDARYBOOST, REGULARBOOST and
 * MAINQUERYBOOST.
 */
using BribeRix.Models;
using Nest;
using System;
using System.Collections.Generic;

namespace BribeRix.Services
{
    public partial class SearchService : ISearchService
    {
        /// <summary>
        /// Has no text query. Every clause in the must list has to match, so hits are ranked by
        /// DateScoreQuery and narrowed only by the author, tag and time filters in the filter
        /// argument.
        /// </summary>
        private ISearchResponse<Event> FilteredMatchAllEvent(string indexName, SearchFilter filter, int page, int pageSize)
        {
            // Page numbers start at 1, so the offset is the count of hits on the earlier pages.
            // For example, page 3 with pageSize 20 skips 40 hits.
            var from = (page - 1) * pageSize;
            // Built before Author is checked. A null Author turns into an empty string here, but
            // the clause is only added to the list when Author has a value.
            QueryContainer authorQuery = new MatchQuery()
            {
                Field = "userID",
                Query = filter.Author.ToString(),
            };
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();

            // Added unconditionally, so the must list is never empty. With no filters set, every
            // document in the index matches and the order comes from this clause's score.
            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQuery);
            }
            // All tags go into one match query. Tags {"a","b"} become "a b", and because a match
            // query ORs its terms by default, a document carrying either tag passes.
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery()
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }
            // Only a non-null Time adds a clause. DateTimeFilter turns it into the time-range
            // condition.
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }
            var sortDescriptor = new SortDescriptor<Event>();
            // Hits are ordered by relevance first. The timestamp sort below only breaks ties
            // between equal scores, with newer documents first.
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);
            // Matched text in any field is wrapped in <b> and </b> so the response builder can
            // show highlighted snippets. From and Size take the offset computed above and the page
            // length.
            return EsClient.Search<Event>(s => s
                .Index(indexName)
                .Query(q => q.Bool(b => b.
                    Must(mustQueryContainerList.ToArray()))).

                Sort(d => sortDescriptor).
                Highlight(h => h
                   .PreTags("<b>")
                   .PostTags("</b>")
                .Fields(f => f.Field("*"))).
                From(from).Size(pageSize));
        }

        public SearchResponse SearchEvent(int AppId, string query, SearchFilter filter, int page, int pageSize)
        {
            // AppId 9 uses the bare "events" index, and any other id is appended, so AppId 4
            // searches "events4".
            var indexName = $"events{(AppId == 9 ? "" : AppId.ToString())}";
            // The original query string goes to the response builder along with the hits, so it
            // can be echoed or used there.
            var result = FilteredSearchEvent(indexName, query, filter, page, pageSize);
            return EventSearchResponse(filter, result, query, page, pageSize);
        }
        private ISearchResponse<Event> FilteredSearchEvent(string indexName, string query, SearchFilter filter, int page, int pageSize)
        {
            var queryType = TextQueryType.BestFields;
            // A query wrapped in double quotes is run as a phrase. The quotes stay in the text
            // sent to Elasticsearch. A lone quote character also passes both checks. A null query
            // throws here, so callers must pass a non-null string.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                queryType = TextQueryType.Phrase;
            }
            var from = (page - 1) * pageSize;
            // These four fields are searched by every multi-match clause below. The first three
            // carry their own boosts, and attachment.content has no boost of its own, so
            // Elasticsearch's default weight applies.
            var fields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST).And("attachment.content");
            QueryContainer authorQuery = new MatchQuery()
            {
                Field = "userID",
                Query = filter.Author.ToString(),
            };
            // The required main clause uses best-fields or phrase matching, as chosen above.
            // MAINQUERYBOOST raises its share of the score compared with the other must clauses.
            QueryContainer mainQuery = new MultiMatchQuery()
            {
                Fields = fields,
                Type = queryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            // Cross-fields matching treats the four fields as one combined field, so a query whose
            // words are split across, say, the primary and regular fields can still match.
            QueryContainer crossFieldQuery = new MultiMatchQuery()
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            // Best-fields matching with the And operator only matches when one field holds every
            // term of the query. It is used as a should clause below.
            QueryContainer optionalQuery = new MultiMatchQuery()
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mainQuery);
            mustQueryContainerList.Add(DateScoreQuery());
            // A quoted query leaves out the cross-fields clause, so its required text condition is
            // just the phrase match on mainQuery.
            if (queryType != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(crossFieldQuery);
            }
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQuery);
            }
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery()
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }
            var sortDescriptor = new SortDescriptor<Event>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);
            // Because the bool query has must clauses, this should clause is optional. It adds
            // score to hits where one field contains all query terms, moving them up without
            // dropping other hits.
            return EsClient.Search<Event>(s => s
                .Index(indexName)
                .Query(q => q.Bool(b => b.
                    Must(mustQueryContainerList.ToArray()).
                    Should(optionalQuery))).

                Sort(d => sortDescriptor).
                Highlight(h => h
                   .PreTags("<b>")
                   .PostTags("</b>")
                .Fields(f => f.Field("*"))).
                From(from).Size(pageSize));
        }

        /// <summary>
        /// Forms
        /// </summary>
        public SearchResponse MatchAllForm(SearchFilter filter, int page, int pageSize)
        {
            // A match-all has no query text, so an empty string goes to the response builder in
            // its place.
            var result = FilteredMatchAllForm(filter, page, pageSize);
            return FormSearchResponse(filter, result, "", page, pageSize);
        }
        private ISearchResponse<Form> FilteredMatchAllForm(SearchFilter filter, int page, int pageSize)
        {
            // Same 1-based offset as the other methods: page 2 with pageSize 10 starts at hit 10.
            var from = (page - 1) * pageSize;
            QueryContainer authorQuery = new MatchQuery()
            {
                Field = "userID",
                Query = filter.Author.ToString(),
            };
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();

            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQuery);
            }
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery()
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }
            var sortDescriptor = new SortDescriptor<Form>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);
            // Forms always use the single fixed "forms" index. None of the form methods take an
            // AppId.
            return EsClient.Search<Form>(s => s.Index("forms")

                .Query(q => q.Bool(b => b.
                    Must(mustQueryContainerList.ToArray()))).

                Sort(d => sortDescriptor).
                Highlight(h => h
                   .PreTags("<b>")
                   .PostTags("</b>")
                .Fields(f => f.Field("*"))).
                From(from).Size(pageSize));
        }
        /// <summary>
        /// Works like SearchEvent but without an AppId, because the index name is fixed.
        /// </summary>
        public SearchResponse SearchForm(string query, SearchFilter filter, int page, int pageSize)
        {
            var result = FilteredSearchForm(query, filter, page, pageSize);
            return FormSearchResponse(filter, result, query, page, pageSize);
        }
        private ISearchResponse<Form> FilteredSearchForm(string query, SearchFilter filter, int page, int pageSize)
        {
            var queryType = TextQueryType.BestFields;
            // Uses the same quote rule as event search: a query that starts and ends with a double
            // quote runs as a phrase, and a null query throws here.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                queryType = TextQueryType.Phrase;
            }
            var from = (page - 1) * pageSize;
            var fields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST).And("attachment.content");
            QueryContainer authorQuery = new MatchQuery()
            {
                Field = "userID",
                Query = filter.Author.ToString(),
            };
            QueryContainer mainQuery = new MultiMatchQuery()
            {
                Fields = fields,
                Type = queryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            QueryContainer crossFieldQuery = new MultiMatchQuery()
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            QueryContainer optionalQuery = new MultiMatchQuery()
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mainQuery);
            mustQueryContainerList.Add(DateScoreQuery());
            // As with events, phrase mode leaves out the cross-fields clause.
            if (queryType != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(crossFieldQuery);
            }
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQuery);
            }
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery()
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }
            var sortDescriptor = new SortDescriptor<Form>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);
            // The optional all-terms clause only raises the score of hits that one field fully
            // matches. It does not filter any hits out.
            return EsClient.Search<Form>(s => s.Index("forms")
                .Query(q => q.Bool(b => b.
                    Must(mustQueryContainerList.ToArray()).
                    Should(optionalQuery))).

                Sort(d => sortDescriptor).
                Highlight(h => h
                    .PreTags("<b>")
                    .PostTags("</b>")
                    .Fields(f => f.Field("*"))).
                From(from).Size(pageSize));
        }

        /// <summary>
        /// Forums
        /// </summary>
        public SearchResponse MatchAllForum(int AppId, SearchFilter filter, int page, int pageSize)
        {
            // AppId 16 maps to the "forums" index, and other ids are appended: AppId 5 gives
            // "forum5". SearchForum uses the same rule, so both entry points always hit the same
            // index for a given AppId.
            var indexName = $"forum{(AppId == 16 ? "s" : AppId.ToString())}";
            // The empty string stands in for query text, because a match-all search has none to
            // pass to ForumSearchResponse.
            var result = FilteredMatchAllForum(indexName, filter, page, pageSize);
            return ForumSearchResponse(filter, result, "", page, pageSize);
        }
        private ISearchResponse<Forum> FilteredMatchAllForum(string indexName, SearchFilter filter, int page, int pageSize)
        {
            var from = (page - 1) * pageSize;
            QueryContainer authorQuery = new MatchQuery()
            {
                Field = "userID",
                Query = filter.Author.ToString(),
            };
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();

            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQuery);
            }
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery()
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }
            var sortDescriptor = new SortDescriptor<Forum>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);
            // Same structure as the event match-all: DateScoreQuery plus the optional filters,
            // relevance first and then newest first, with <b> highlighting on all fields.
            return EsClient.Search<Forum>(s => s
                .Index(indexName)
                .Query(q => q.Bool(b => b.
                    Must(mustQueryContainerList.ToArray()))).
                Sort(d => sortDescriptor).
                Highlight(h => h
                   .PreTags("<b>")
                   .PostTags("</b>")
                .Fields(f => f.Field("*"))).
                From(from).Size(pageSize));
        }
        public SearchResponse SearchForum(int AppId, string query, SearchFilter filter, int page, int pageSize)
        {
            // AppId 16 resolves to "forums", and for example AppId 3 resolves to "forum3".
            var indexName = $"forum{(AppId == 16 ? "s" : AppId.ToString())}";
            var result = FilteredSearchForum(indexName, query, filter, page, pageSize);
            return ForumSearchResponse(filter, result, query, page, pageSize);
        }
        private ISearchResponse<Forum> FilteredSearchForum(string indexName, string query, SearchFilter filter, int page, int pageSize)
        {
            var queryType = TextQueryType.BestFields;
            // A query such as "\"annual meeting\"" passes both checks and switches the main clause
            // to phrase matching. The quotes are still sent with the text.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                queryType = TextQueryType.Phrase;
            }
            var from = (page - 1) * pageSize;
            var fields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST).And("attachment.content");
            QueryContainer authorQuery = new MatchQuery()
            {
                Field = "userID",
                Query = filter.Author.ToString(),
            };
            QueryContainer mainQuery = new MultiMatchQuery()
            {
                Fields = fields,
                Type = queryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            QueryContainer crossFieldQuery = new MultiMatchQuery()
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            QueryContainer optionalQuery = new MultiMatchQuery()
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mainQuery);
            mustQueryContainerList.Add(DateScoreQuery());
            // Leaving out the cross-fields clause keeps a quoted forum query limited to the phrase
            // match in its required text condition.
            if (queryType != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(crossFieldQuery);
            }
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQuery);
            }
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery()
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }
            var sortDescriptor = new SortDescriptor<Forum>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);
            // Forum hits come back highlighted and paged in the same way as events and forms.
            // Sorting by score and then timestamp gives a stable order for equal scores.
            return EsClient.Search<Forum>(s => s
                .Index(indexName)
                .Query(q => q.Bool(b => b.
                    Must(mustQueryContainerList.ToArray()).
                    Should(optionalQuery))).

                Sort(d => sortDescriptor).
                Highlight(h => h
                    .PreTags("<b>")
                    .PostTags("</b>")
                    .Fields(f => f.Field("*"))).
                From(from).Size(pageSize));
        }

        /// <summary>
        /// GraphicApps
        /// </summary>
        public SearchResponse MatchAllGraphicApp(int AppId, SearchFilter filter, int page, int pageSize)
        {
            // AppId 23 maps to the "graphicapps" index, and other ids are appended, so AppId 7
            // gives "graphicapp7".
            var indexName = $"graphicapp{(AppId == 23 ? "s" : AppId.ToString())}";
            // Passes the empty string as query text, the same as the other match-all entry points,
            // so GraphicAppSearchResponse gets "" rather than null.
            var result = FilteredMatchAllGraphicApp(indexName, filter, page, pageSize);
            return GraphicAppSearchResponse(filter, result, "", page, pageSize);
        }
    }
}
