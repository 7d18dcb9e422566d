/*
 * Builds Elasticsearch requests through NEST for graphic apps, jobs and libraries, then hands each
 * raw response and the caller's paging values to a per-type response builder. Public entry points
 * pick the index name from AppId (jobs always use "jobs"), call a private builder, and return its
 * result through GraphicAppSearchResponse, JobSearchResponse or LibrarySearchResponse. Filter-only
 * builders require DateScoreQuery plus optional author, tag and time clauses. Text builders add a
 * boosted multi_match over three weighted fields, a cross_fields clause unless the query is
 * quoted, and an optional all-terms clause. Every request sorts by score then timestamp,
 * highlights all fields with <b> tags and pages with from/size.
 */
using BribeRix.Models;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BribeRix.Services
{
    public partial class SearchService : ISearchService
    {        
        //Function to query based on filters only: returns all results matching the filter conditions
        private ISearchResponse<GraphicApp> FilteredMatchAllGraphicApp(string indexName, SearchFilter filter, int page, int pageSize)
        {
            //construct offset
            int from = (page - 1) * pageSize;

            //Must query containers
            var authorFilter = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            // The author clause is built unconditionally, but it only reaches the request when
            // filter.Author has a value, so a null author adds no constraint.
            QueryContainer authorQueryContainer = authorFilter;

            // Every entry here becomes a must clause, so a hit has to satisfy all of them; each
            // optional filter below only narrows the result set.
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            // DateScoreQuery goes in first and unconditionally, so the bool query always has at
            // least one must clause even when every filter is empty.
            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQueryContainer);
            }

            //Add filter query only if Tags is not Empty
            if (filter.Tags != null && filter.Tags.Length != 0)
            {
                // Tags are joined into one space-separated match query, so ["ui","dark"] becomes
                // "ui dark"; with match's default OR operator a document needs only one of the
                // tags.
                mustQueryContainerList.Add(new MatchQuery() { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            //Add filter query only if date range is not null
            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));


            //Sorting
            var sortDescriptor = new SortDescriptor<GraphicApp>();
            // Score is the primary key; timestamp only breaks ties, so equally scored hits come
            // back newest first.
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // The bool query holds only must clauses. Paging is offset-based: page 3 with pageSize
            // 20 gives from 40, so the first 40 sorted hits are skipped.
            return EsClient.Search<GraphicApp>(
               s => s.Index(indexName)
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray())))
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                            .PreTags("<b>")
                            .PostTags("</b>")
                        .Fields(
                            f => f.Field("*")
                        ))
                    .From(from)
                    .Size(pageSize));
        }

        //Graphic Apps Search:
        public SearchResponse SearchGraphicApp(int AppId, string query, SearchFilter filter, int page, int pageSize)
        {
            //Handles Old and New Graphic apps
            var indexName = string.Format("graphicapp{0}", AppId == 23 ? "s" : AppId.ToString());
            // AppId 23 maps to the "graphicapps" index. Any other id is appended, so 5
            // gives "graphicapp5".
            var response = FilteredSearchGraphicApp(indexName, query, filter, page, pageSize);
            // The raw NEST response is passed on with the filter, query text and paging values,
            // leaving result shaping to the response builder.
            return GraphicAppSearchResponse(filter, response, query, page, pageSize);
        }

        //Function to perform a Graphic App search based on a query input and filters
        private ISearchResponse<GraphicApp> FilteredSearchGraphicApp(string indexName, string query, SearchFilter filter, int page, int pageSize)
        {
            //Check for phrase query -For Search inside ""
            var multMatchTypeForMustQuery = Nest.TextQueryType.BestFields;
            // A query wrapped in double quotes, such as "\"blue sky\"", switches the main clause
            // to phrase matching; the quotes stay in the query text. query must not be null, since
            // StartsWith is called on it.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                // Phrase type needs the terms adjacent and in order within a field, instead of
                // best_fields picking the best-scoring single field.
                multMatchTypeForMustQuery = TextQueryType.Phrase;
            }

            //Construct offset
            int from = (page - 1) * pageSize;

            //Two types of search - For documents with added weightage, For documents without weightage(Regular Search)
            var primaryFields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST);

            #region Query Variables

            //Must query containers

            var authorFilter = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            // As in the filter-only builders, this clause is added only when filter.Author has a
            // value.
            QueryContainer authorQueryContainer = authorFilter;

            // The main clause searches the three fields weighted by PRIMARYBOOST, SECONDARYBOOST
            // and REGULARBOOST, and its whole contribution is further scaled by MAINQUERYBOOST.
            var mainMultiMatchQuery = new MultiMatchQuery
            {
                Fields = primaryFields,
                Type = multMatchTypeForMustQuery,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            // Wrapped as a QueryContainer so it can sit in the same must list as the filter
            // clauses.
            QueryContainer mustSearchMultiMatchQueryContainer = mainMultiMatchQuery;

            //Should query containers
            var allTermsMatchQuery = new MultiMatchQuery
            {
                Fields = primaryFields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            // cross_fields treats the three fields as one combined field, so each query term may
            // be found in a different field; this complements the best_fields main clause.
            var crossFieldMatchQuery = new MultiMatchQuery
            {
                Fields = primaryFields,
                Type = TextQueryType.CrossFields,
                Query = query
            };
            #endregion

            // Clause order does not change which documents match, because every must clause is
            // required.
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mustSearchMultiMatchQueryContainer);
            // The same DateScoreQuery used by the filter-only builders is required here too.
            mustQueryContainerList.Add(DateScoreQuery());

            // Quoted searches skip the cross_fields clause, so their text constraint comes from
            // the phrase clause alone; unquoted searches must satisfy both the best_fields and
            // cross_fields clauses.
            if (multMatchTypeForMustQuery != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(crossFieldMatchQuery);
            }
            if (filter.Author.HasValue)
            {
                // With an author set, only documents whose userID matches filter.Author remain.
                mustQueryContainerList.Add(authorQueryContainer);
            }
            //Add filter query only if Tags is not Empty
            if (filter.Tags != null && filter.Tags.Length != 0)
            {
                // Same space-joined tag match as the filter-only builders.
                mustQueryContainerList.Add(new MatchQuery() { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            //Add filter query only if date range is not null
            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));


            //Sorting
            var sortDescriptor = new SortDescriptor<GraphicApp>();
            // Sorting explicitly on _score keeps relevance first; timestamp descending orders ties
            // newest first.
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // A should clause beside must clauses never removes a hit; documents whose single best
            // field contains every query term (Operator.And) just gain extra score.
            QueryContainer[] shouldQueryContainerArray = { allTermsMatchQuery };
            // Same request shape as the filter-only builder, plus the should array; the offset
            // follows the same (page - 1) * pageSize rule.
            return EsClient.Search<GraphicApp>(
               s => s.Index(indexName)
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray()).Should(shouldQueryContainerArray)))
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                             .PreTags("<b>")
                             .PostTags("</b>")
                        .Fields(
                            f => f.Field("*")
                        ))
                    .From(from)
                    .Size(pageSize));
        }

        //Job Search
        public SearchResponse MatchAllJob(SearchFilter filter, int page, int pageSize)
        {
            // No index argument is needed, because the job builders always search the "jobs"
            // index.
            var response = FilteredMatchAllJob(filter, page, pageSize);
            // Match-all paths pass an empty query to the response builder, while SearchJob passes
            // the user's text.
            return JobSearchResponse(filter, response, "", page, pageSize);
        }

        //Function to query based on filters only: returns all results matching the filter conditions
        private ISearchResponse<Models.Job> FilteredMatchAllJob(SearchFilter filter, int page, int pageSize)
        {
            //construct offset
            int from = (page - 1) * pageSize;

            //Must query containers
            var authorFilter = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            // Added below only when filter.Author has a value.
            QueryContainer authorQueryContainer = authorFilter;

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            // DateScoreQuery is required first, exactly as in the graphic app filter-only builder.
            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Author.HasValue)
            {
                // Restricts hits to the given userID.
                mustQueryContainerList.Add(authorQueryContainer);
            }

            //Add filter query only if Tags is not Empty
            if (filter.Tags != null && filter.Tags.Length != 0)
            {
                // Tags joined with spaces into a single match query, so any one tag is enough.
                mustQueryContainerList.Add(new MatchQuery() { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            //Add filter query only if date range is not null
            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));


            //Sorting
            var sortDescriptor = new SortDescriptor<Models.Job>();
            // Score first, then newest timestamp for ties.
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // The index is fixed to "jobs"; otherwise the request matches the graphic app
            // filter-only request.
            return EsClient.Search<Models.Job>(
               s => s.Index("jobs")
                   .Query(q => q
                       .Bool(b => b
                           .Must(mustQueryContainerList.ToArray())))
                   .Sort(d => sortDescriptor)
                   .Highlight(h => h
                            .PreTags("<b>")
                            .PostTags("</b>")
                       .Fields(
                           f => f.Field("*")
                       ))
                    .From(from)
                   .Size(pageSize));
        }

        /// <summary>
        /// Unlike graphic apps and libraries, job search takes no AppId, since all jobs live in one
        /// index.
        /// </summary>
        public SearchResponse SearchJob(string query, SearchFilter filter, int page, int pageSize)
        {
            // The builder runs the text search; its raw response is then shaped with the original
            // query text.
            var response = FilteredSearchJob(query, filter, page, pageSize);
            return JobSearchResponse(filter, response, query, page, pageSize);
        }

        /// <summary>
        /// This follows the same clause layout as the graphic app search.
        /// </summary>
        private ISearchResponse<Models.Job> FilteredSearchJob(string query, SearchFilter filter, int page, int pageSize)
        {
            //Check for phrase query -For Search inside ""
            var multMatchTypeForMustQuery = Nest.TextQueryType.BestFields;
            // A fully quoted query turns the main clause into a phrase match; the quote characters
            // remain in the text.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                // Phrase mode also drops the cross_fields clause further down.
                multMatchTypeForMustQuery = TextQueryType.Phrase;
            }

            //Construct offset
            int from = (page - 1) * pageSize;

            //Two types of search - For documents with added weightage, For documents without weightage(Regular Search)
            var primaryFields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST);


            #region Query Variables

            //Must query containers

            var authorFilter = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            // Included only when filter.Author has a value.
            QueryContainer authorQueryContainer = authorFilter;

            // Main text clause over the three weighted fields, scaled by MAINQUERYBOOST and typed
            // by the quote check above.
            var mainMultiMatchQuery = new MultiMatchQuery
            {
                Fields = primaryFields,
                Type = multMatchTypeForMustQuery,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            // Wrapped so it joins the must list.
            QueryContainer mustSearchMultiMatchQueryContainer = mainMultiMatchQuery;

            //Should query containers
            var allTermsMatchQuery = new MultiMatchQuery
            {
                Fields = primaryFields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            // Lets query terms be spread across the three fields rather than found in one.
            var crossFieldMatchQuery = new MultiMatchQuery
            {
                Fields = primaryFields,
                Type = TextQueryType.CrossFields,
                Query = query
            };
            #endregion

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mustSearchMultiMatchQueryContainer);
            // DateScoreQuery is required alongside the text clause.
            mustQueryContainerList.Add(DateScoreQuery());

            // Only unquoted queries also have to satisfy the cross_fields clause.
            if (multMatchTypeForMustQuery != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(crossFieldMatchQuery);
            }
            if (filter.Author.HasValue)
            {
                // Narrows hits to the given author.
                mustQueryContainerList.Add(authorQueryContainer);
            }
            //Add filter query only if Tags is not Empty
            if (filter.Tags != null && filter.Tags.Length != 0)
            {
                // Any one of the joined tags satisfies this clause.
                mustQueryContainerList.Add(new MatchQuery() { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            //Add filter query only if date range is not null
            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));


            //Sorting
            var sortDescriptor = new SortDescriptor<Models.Job>();
            // Relevance first, newest first among equal scores.
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // Optional clause that boosts hits containing every term in one field.
            QueryContainer[] shouldQueryContainerArray = { allTermsMatchQuery };
            // Same clause layout as the graphic app text search, aimed at the "jobs" index.
            return EsClient.Search<Models.Job>(
               s => s.Index("jobs")
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray()).Should(shouldQueryContainerArray)))
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                             .PreTags("<b>")
                             .PostTags("</b>")
                        .Fields(
                            f => f.Field("*")
                        ))
                    .From(from)
                    .Size(pageSize));
        }

        //Library Search:
        public SearchResponse MatchAllLibrary(int AppId, SearchFilter filter, int page, int pageSize)
        {
            //Handles Old and New Libraries
            var indexName = AppId == 12 ? "libraries" : string.Format("library{0}", AppId.ToString());
            // AppId 12 maps to the "libraries" index. For example, 7 gives "library7".
            var response = FilteredMatchAllLibrary(indexName,filter, page, pageSize);
            // Match-all passes an empty query to the library response builder.
            return LibrarySearchResponse(filter, response, "", page, pageSize);
        }

        //Function to query based on filters only: returns all results matching the filter conditions
        private ISearchResponse<Library> FilteredMatchAllLibrary(string indexName, SearchFilter filter, int page, int pageSize)
        {
            //construct offset
            int from = (page - 1) * pageSize;

            //Must query containers
            var authorFilter = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            // Kept out of the request unless filter.Author has a value.
            QueryContainer authorQueryContainer = authorFilter;

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            // DateScoreQuery is required first in every library request, as in the other builders.
            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Author.HasValue)
            {
                // Restricts hits to the given userID.
                mustQueryContainerList.Add(authorQueryContainer);
            }

            //Add filter query only if Tags is not Empty
            if (filter.Tags != null && filter.Tags.Length != 0)
            {
                // Space-joined tag match; any one tag is enough.
                mustQueryContainerList.Add(new MatchQuery() { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            //Add filter query only if date range is not null
            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));


            //Sorting
            var sortDescriptor = new SortDescriptor<Library>();
            // Score first, newest timestamp for ties.
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // Library filter-only request against the index chosen by MatchAllLibrary, paged with
            // from/size.
            return EsClient.Search<Library>(
               s => s.Index(indexName)
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray())))
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                            .PreTags("<b>")
                            .PostTags("</b>")
                        .Fields(
                            f => f.Field("*")
                        ))
                    .From(from)
                    .Size(pageSize));
        }

        //Library Search:
        public SearchResponse SearchLibrary(int AppId, string query, SearchFilter filter, int page, int pageSize)
        {
            //Handles Old and New Libraries
            var indexName = AppId == 12 ? "libraries" : string.Format("library{0}", AppId.ToString());
            // The index name follows the same rule as MatchAllLibrary: 12 gives "libraries", and any
            // other id is appended.
            var response = FilteredSearchLibrary(indexName, query, filter, page, pageSize);
            // The library response receives the user's query text, unlike the match-all path.
            return LibrarySearchResponse(filter, response, query, page, pageSize);
        }

        //Function to perform a Library App search based on a query input and filters
        private ISearchResponse<Library> FilteredSearchLibrary(string indexName, string query, SearchFilter filter, int page, int pageSize)
        {
            //Check for phrase query -For Search inside ""
            var multMatchTypeForMustQuery = Nest.TextQueryType.BestFields;
            // Fully quoted input selects phrase matching for the main clause.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                // Phrase mode also removes the cross_fields requirement below.
                multMatchTypeForMustQuery = TextQueryType.Phrase;
            }

            //Construct offset
            int from = (page - 1) * pageSize;

            //Two types of search - For documents with added weightage, For documents without weightage(Regular Search)
            var primaryFields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST);

            #region Query Variables

            //Must query containers

            var authorFilter = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            // Used only when filter.Author has a value.
            QueryContainer authorQueryContainer = authorFilter;

            // Main text clause over the weighted fields, scaled by MAINQUERYBOOST.
            var mainMultiMatchQuery = new MultiMatchQuery
            {
                Fields = primaryFields,
                Type = multMatchTypeForMustQuery,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            // Wrapped so it joins the must list.
            QueryContainer mustSearchMultiMatchQueryContainer = mainMultiMatchQuery;

            //Should query containers
            var allTermsMatchQuery = new MultiMatchQuery
            {
                Fields = primaryFields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            // Allows terms to match across different fields.
            var crossFieldMatchQuery = new MultiMatchQuery
            {
                Fields = primaryFields,
                Type = TextQueryType.CrossFields,
                Query = query
            };
            #endregion

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mustSearchMultiMatchQueryContainer);
            // DateScoreQuery is required beside the text clause.
            mustQueryContainerList.Add(DateScoreQuery());

            if (multMatchTypeForMustQuery != TextQueryType.Phrase)
            {
                // Added only for unquoted queries, so both text clauses must then match.
                mustQueryContainerList.Add(crossFieldMatchQuery);
            }
            if (filter.Author.HasValue)
            {
                // Narrows hits to the given author.
                mustQueryContainerList.Add(authorQueryContainer);
            }
            //Add filter query only if Tags is not Empty
            if (filter.Tags != null && filter.Tags.Length != 0)
            {
                // Any one of the joined tags satisfies this clause.
                mustQueryContainerList.Add(new MatchQuery() { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            //Add filter query only if date range is not null
            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));


            //Sorting
            var sortDescriptor = new SortDescriptor<Library>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            // Timestamp only orders hits whose scores are equal.
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // Optional all-terms clause; it only raises scores.
            QueryContainer[] shouldQueryContainerArray = { allTermsMatchQuery };
            // Same layout as the other text searches, aimed at the library index picked by
            // SearchLibrary.
            return EsClient.Search<Library>(
               s => s.Index(indexName)
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray()).Should(shouldQueryContainerArray)))
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                             .PreTags("<b>")
                             .PostTags("</b>")
                        .Fields(
                            f => f.Field("*")
                        ))
                    .From(from)
                    .Size(pageSize));
        }

        //Marketplace Search:
        public SearchResponse MatchAllMarketplace(SearchFilter filter, int page, int pageSize)
        {
            // Marketplace match-all takes no AppId; the index is chosen inside
            // FilteredMatchAllMarketplace.
            var response = FilteredMatchAllMarketplace(filter, page, pageSize);
            // As with the other match-all paths, an empty query is passed to the response builder.
            return MarketplaceSearchResponse(filter, response, "", page, pageSize);
        }
    }
}
