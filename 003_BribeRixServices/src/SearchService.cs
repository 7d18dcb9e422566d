/*
 * Builds and runs Elasticsearch queries through NEST for four groups of documents: every index,
 * app builder data, applications and blog posts. It then turns the raw hits into SearchResponse
 * objects. Each public method either calls a private Filtered* builder or queries inline, then
 * hands the NEST response to a response-building helper. The builders share one pattern: a list of
 * must clauses seeded with the date-decay score query, optional site, author, tag and time clauses
 * taken from the SearchFilter, and sometimes a should clause that rewards all-terms matches. Most
 * also sort by score then timestamp, and all highlight every field and page with from/size. The
 * only shared state is the client and link service set in the constructor; the boost and decay
 * constants are used as they stand.
 */
using Autofac.Extras.DynamicProxy;
using Nest;
using Nest.JsonNetSerializer;
using System;
using System.Collections.Generic;
using System.Linq;
using BribeRix.Models;
using BribeRix.Models.Extensions;
using BribeRix.Models.Extensions.Mapper;
using Elasticsearch.Net;
using BribeRix.Services.Interceptors;

namespace BribeRix.Services
{
    [Intercept(typeof(InvocationLogger))]
    public partial class SearchService : ISearchService
    {
        /// <summary>
        /// One client serves every method; it is built once in the constructor and never replaced,
        /// so all queries go to the same node.
        /// </summary>
        protected ElasticClient EsClient;
        /// <summary>
        /// Set once from the injected service in the constructor and not reassigned afterwards.
        /// </summary>
        protected ISearchResultLinkService LinkService;

        public SearchService(ISearchResultLinkService linkService)
        {
            // The endpoint is fixed to a single node on localhost port 9200; no configuration is
            // read.
            Uri uri = new Uri("http://localhost:9200");
            // A single-node pool does no sniffing or failover, and "_all" as default index only
            // applies to requests that name no index, while each search below names its own.
            ConnectionSettings settings = new ConnectionSettings(new SingleNodeConnectionPool(uri), JsonNetSerializer.Default).DefaultIndex("_all");

            EsClient = new ElasticClient(settings);
            LinkService = linkService;
        }

        #region Base Methods
        /// <summary>
        /// Returns NEST's cluster health response as is, with no mapping into the service's own
        /// models.
        /// </summary>
        public ClusterHealthResponse ClusterHealth()
        {
            return EsClient.Cluster.Health();
        }

        public SearchResponse MatchAll(SearchFilter filter, int page, int pageSize)
        {
            // Lists documents from every index without any search text, ranked by the date decay
            // and narrowed only by the filter.
            var result = FilteredMatchAll(filter, page, pageSize);

            var results = new List<Models.Result>();
            // Each hit is mapped, then given a link; a hit whose SetLink throws is left out, so a
            // page can hold fewer than pageSize results while the total passed on is still the
            // server's hit count.
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);
                try
                {
                    SetLink(searchResult, hit);
                    results.Add(searchResult);
                }
                catch (Exception)
                {
                }
            }

            // An empty query string is echoed back because no text was searched.
            return SearchResponse("", results.ToArray<Models.Result>(), page, pageSize, (int)result.Total, result.IsValid, "");
        }

        /// <summary>
        /// A function score query with no inner query matches every document, so adding it as a
        /// must clause never narrows results but weights them by age. Documents within DECAYOFFSET
        /// days of now keep full weight, and at DECAYOFFSET plus DECAYSCALE days the exponential
        /// factor has fallen to DECAYFRACTION.
        /// </summary>
        private QueryContainer DateScoreQuery()
        {
            Time scale = new Time(DECAYSCALE, TimeUnit.Day);
            Time offset = new Time(DECAYOFFSET, TimeUnit.Day);

            return new FunctionScoreQuery
            {
                Functions = new List<IScoreFunction>
                {
                    new ExponentialDateDecayFunction
                    {
                        // Origin is taken from DateTime.UtcNow on each call, so the decay follows
                        // the current time; Multiply folds the decay into the score and DECAYBOOST
                        // scales the whole clause.
                        Field = "timestamp",
                        Origin = DateTime.UtcNow,
                        Decay = DECAYFRACTION,
                        Scale = scale,
                        Offset = offset
                    }
                },
                BoostMode = FunctionBoostMode.Multiply,
                Boost = DECAYBOOST
            };
        }

        /// <summary>
        /// Keeps documents whose timestamp lies between RangeDateTime(t) and now, so documents with
        /// future timestamps are dropped even if they fall after the start.
        /// </summary>
        private DateRangeQuery DateTimeFilter(string t)
        {
            return new DateRangeQuery
            {
                Field = "timestamp",
                GreaterThanOrEqualTo = RangeDateTime(t),
                LessThanOrEqualTo = DateTime.UtcNow
            };
        }

        private ISearchResponse<dynamic> FilteredMatchAll(SearchFilter filter, int page, int pageSize)
        {
            // Pages are 1-based: page 1 with pageSize 20 gives from 0, page 3 gives from 40.
            int from = (page - 1) * pageSize;

            // Built before the HasValue check; a Nullable with no value turns into an empty
            // string, but the clause is only added when Site has a value.
            var SiteQuery = new MatchQuery
            {
                Field = "parentSiteID",
                Query = filter.Site.ToString()
            };

            var AuthorQuery = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            var mustQueryContainerList = new List<QueryContainer>();
            // Seeding with the decay query means the bool always has at least one must clause that
            // matches everything, so an empty filter returns every document, newest weighted
            // highest.
            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Site.HasValue)
            {
                mustQueryContainerList.Add(SiteQuery);
            }
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(AuthorQuery);
            }
            // Tags are joined with spaces, so ["a","b"] becomes "a b"; a match query uses OR by
            // default, so a document with either tag passes.
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(
                    new MatchQuery
                    {
                        Field = "tags",
                        Query = string.Join(" ", filter.Tags)
                    });
            }
            // Only null is ruled out; any other string, empty included, goes to RangeDateTime.
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(
                    DateTimeFilter(filter.Time)
                );
            }

            // Ordering descriptor
            var sortDescriptor = new SortDescriptor<dynamic>();
            // Score comes first; timestamp only breaks ties between equal scores.
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // Searching all indices with a dynamic document type lets hits of any shape come back;
            // every field is highlighted with bold tags around the matched text.
            return EsClient.Search<dynamic>(
                s => s.AllIndices()
                .Query(q =>
                    q.Bool(b =>
                        b.Must(mustQueryContainerList.ToArray())
                    )
                )
                .Sort(d => sortDescriptor)
                .Highlight(h => h
                    .PreTags("<b>")
                    .PostTags("</b>")
                    .Fields(
                        f => f.Field("*")
                    )
                )
                .From(from)
                .Size(pageSize));
        }


        /// <summary>
        /// Returns search results.
        /// </summary>
        /// <param name="query">The text to search on.</param>
        /// <param name="filter">Filter document types. (@public, Wiki, Blogpost, AppData, People)</param>
        /// <param name="page">The page to display.</param>
        /// <param name="pageSize">Number of items returned.</param>
        /// <returns>SearchResponse object.</returns>
        public SearchResponse SearchAll(string query, SearchFilter filter, int page, int pageSize)
        {
            // Same flow as MatchAll, but the hits come from a text query, so only documents
            // matching the text appear.
            var result = FilteredSearchAll(query, filter, page, pageSize);

            var results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);
                try
                {
                    SetLink(searchResult, hit);
                    results.Add(searchResult);
                }
                catch (Exception)
                {
                }
            }

            // The query is echoed back with the page, size, total and validity flag from the
            // server.
            return SearchResponse(query, results.ToArray<Models.Result>(), page, pageSize, (int)result.Total, result.IsValid, "");
        }

        private ISearchResponse<dynamic> FilteredSearchAll(string query, SearchFilter filter, int page, int pageSize)
        {
            // Type of query to use
            Nest.TextQueryType queryType = Nest.TextQueryType.BestFields;
            // A query wrapped in double quotes, such as "\"red car\"", switches to phrase matching
            // with the quotes left in the text; query must not be null or StartsWith throws.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                queryType = Nest.TextQueryType.Phrase;
            }

            // Same 1-based paging as in the match-all builders.
            int from = (page - 1) * pageSize;

            // Main search fields
            Fields searchFields = new Field("_primarySearch", boost: PRIMARYBOOST)
                .And("_secondarySearch", boost: SECONDARYBOOST)
                .And("_regularSearch", boost: REGULARBOOST)
                .And("attachment.content");


            var SiteQuery = new MatchQuery
            {
                Field = "parentSiteID",
                Query = filter.Site.ToString()
            };

            var AuthorQuery = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            // Main queries

            var MainQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = queryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };
            // Cross-fields scores the weighted fields as if they were one combined field, so terms
            // spread across several fields still count.
            var PhraseQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = Nest.TextQueryType.CrossFields,
                Query = query
            };
            // Used only as a should clause: with must clauses present it filters nothing and only
            // adds score where one field alone holds every term, weighted by PRIMARYBOOST times
            // MAINQUERYBOOST.
            var PremiumQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = Nest.TextQueryType.BestFields,
                Query = query,
                Operator = Nest.Operator.And,
                Boost = PRIMARYBOOST * MAINQUERYBOOST
            };

            var mustQueryContainerList = new List<QueryContainer>();
            // Every document must satisfy the main text query, which is what narrows results
            // compared with the match-all path.
            mustQueryContainerList.Add(MainQuery);
            mustQueryContainerList.Add(DateScoreQuery());
            // For a quoted query the cross-fields clause is left out, so matching and ranking rest
            // on the phrase query alone.
            if (queryType != Nest.TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(PhraseQuery);
            }
            if (filter.Site.HasValue)
            {
                mustQueryContainerList.Add(SiteQuery);
            }
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(AuthorQuery);
            }
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(
                    new MatchQuery
                    {
                        Field = "tags",
                        Query = string.Join(" ", filter.Tags)
                    });
            }
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(
                    DateTimeFilter(filter.Time)
                );
            }

            // Should clauses here do not decide which documents match; they only raise the score
            // of documents that also satisfy every must clause.
            var shouldQueryContainerArray = new List<QueryContainer>
            {
                PremiumQuery
            };

            // Ordering descriptor
            var sortDescriptor = new SortDescriptor<dynamic>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // Same sort, highlight and paging as FilteredMatchAll, with the premium clause added
            // as a should clause.
            return EsClient.Search<dynamic>(
                s => s.AllIndices()
                .Query(q =>
                    q.Bool(b =>
                        b.Must(mustQueryContainerList.ToArray())
                        .Should(shouldQueryContainerArray.ToArray())
                    )
                )
                .Sort(d => sortDescriptor)
                .Highlight(h => h
                    .PreTags("<b>")
                    .PostTags("</b>")
                    .Fields(
                        f => f.Field("*")
                    )
                )
                .From(from)
                .Size(pageSize));
        }
        #endregion

        #region AppBuilder
        /// <summary>
        /// Returns AppData results.
        /// </summary>
        /// <param name="AppId">The application whose data is searched.</param>
        /// <param name="filter">Filter document types. (@public, Wiki, Blogpost, AppData, People)</param>
        /// <param name="page">The page to display.</param>
        /// <param name="pageSize">Number of items returned.</param>
        /// <returns>SearchResponse object.</returns>
        public SearchResponse MatchAllAppBuilder(int AppId, SearchFilter filter, int page, int pageSize)
        {
            // AppId 31 maps to the bare "appbuilderdata" index, any other id is appended, e.g. 7
            // gives "appbuilderdata7".
            string indexName = string.Format("appbuilderdata{0}", AppId == 31 ? "" : AppId.ToString());
            var result = FilteredMatchAllAppBuilder(indexName, filter, page, pageSize);
            // The filter is passed on along with the typed response, and an empty string stands
            // for the query.
            return AppBuilderSearchResponse(filter, result, "", page, pageSize);
        }

        /// <summary>
        /// Mirrors FilteredMatchAll but has no site clause and targets one named index with results
        /// typed as AppBuilder.
        /// </summary>
        private ISearchResponse<AppBuilder> FilteredMatchAllAppBuilder(string indexName, SearchFilter filter, int page, int pageSize)
        {
            int from = (page - 1) * pageSize;

            var AuthorQuery = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            var mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(AuthorQuery);
            }
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(
                    new MatchQuery
                    {
                        Field = "tags",
                        Query = string.Join(" ", filter.Tags)
                    });
            }
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(
                    DateTimeFilter(filter.Time)
                );
            }

            // Ordering descriptor
            var sortDescriptor = new SortDescriptor<AppBuilder>();
            // Score first, then timestamp as tiebreaker, as in the other builders.
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // Only the one index named by the caller is searched, and hits are deserialized into
            // AppBuilder.
            return EsClient.Search<AppBuilder>(
                s => s.Index(indexName)
                .Query(q =>
                    q.Bool(b =>
                        b.Must(mustQueryContainerList.ToArray())
                    )
                )
                .Sort(d => sortDescriptor)
                .Highlight(h => h
                    .PreTags("<b>")
                    .PostTags("</b>")
                    .Fields(
                        f => f.Field("*")
                    )
                )
                .From(from)
                .Size(pageSize));
        }


        /// <summary>
        /// Returns AppData results.
        /// </summary>
        /// <param name="query">The text to search on.</param>
        /// <param name="filter">Filter document types. (@public, Wiki, Blogpost, AppData, People)</param>
        /// <param name="page">The page to display.</param>
        /// <param name="pageSize">Number of items returned.</param>
        /// <returns>SearchResponse object.</returns>
        public SearchResponse SearchAppBuilder(int AppId, string query, SearchFilter filter, int page, int pageSize)
        {
            // Same index-name rule as MatchAllAppBuilder: 31 gives "appbuilderdata", any other id
            // is appended.
            string indexName = string.Format("appbuilderdata{0}", AppId == 31 ? "" : AppId.ToString());
            var result = FilteredSearchAppBuilder(indexName, query, filter, page, pageSize);
            return AppBuilderSearchResponse(filter, result, query, page, pageSize);
        }

        /// <summary>
        /// Mirrors FilteredSearchAll without the site clause, searching one named index.
        /// </summary>
        private ISearchResponse<AppBuilder> FilteredSearchAppBuilder(string indexName, string query, SearchFilter filter, int page, int pageSize)
        {
            // Type of query to use
            Nest.TextQueryType queryType = Nest.TextQueryType.BestFields;
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                queryType = Nest.TextQueryType.Phrase;
            }

            int from = (page - 1) * pageSize;

            // Main search fields
            Fields searchFields = new Field("_primarySearch", boost: PRIMARYBOOST)
                .And("_secondarySearch", boost: SECONDARYBOOST)
                .And("_regularSearch", boost: REGULARBOOST)
                .And("attachment.content");

            var AuthorQuery = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            // Main queries
            var MainQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = queryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };
            // Despite its name this goes into the must list, and only for unquoted queries, as in
            // FilteredSearchAll.
            var ShouldQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = Nest.TextQueryType.CrossFields,
                Query = query
            };
            // Unlike in FilteredSearchAll this premium clause carries no extra boost, so all-terms
            // matches gain less here.
            var PremiumQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = Nest.TextQueryType.BestFields,
                Query = query,
                Operator = Nest.Operator.And
            };

            var mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(MainQuery);
            mustQueryContainerList.Add(DateScoreQuery());
            // A quoted query drops the cross-fields clause, leaving the phrase query to decide
            // matches.
            if (queryType != Nest.TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(ShouldQuery);
            }
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(AuthorQuery);
            }
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(
                    new MatchQuery
                    {
                        Field = "tags",
                        Query = string.Join(" ", filter.Tags)
                    });
            }
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(
                    DateTimeFilter(filter.Time)
                );
            }

            // Ordering descriptor
            var sortDescriptor = new SortDescriptor<AppBuilder>();
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // One optional clause; it only adds score to documents already matching every must
            // clause.
            var shouldQueryContainerArray = new List<QueryContainer>
            {
                PremiumQuery
            };

            // Hits are typed as AppBuilder and taken from the single index chosen by the caller.
            return EsClient.Search<AppBuilder>(
                s => s.Index(indexName)
                .Query(q =>
                    q.Bool(b =>
                        b.Must(mustQueryContainerList.ToArray())
                        .Should(shouldQueryContainerArray.ToArray())
                    )
                )
                .Sort(d => sortDescriptor)
                .Highlight(h => h
                    .PreTags("<b>")
                    .PostTags("</b>")
                    .Fields(
                        f => f.Field("*")
                    )
                )
                .From(from)
                .Size(pageSize));
        }
        #endregion

        #region Application
        /// <summary>
        /// Returns Application results.
        /// </summary>
        /// <param name="page">The page to display.</param>
        /// <param name="pageSize">Number of items returned.</param>
        /// <returns>SearchResponse object.</returns>
        public SearchResponse MatchAllApplication(int page, int pageSize)
        {
            // A plain match-all on the "apps" index with no date decay, filter or sort, paged with
            // the same 1-based arithmetic.
            var result = EsClient.Search<Application>(
                s => s.Index("apps").Query(q =>
                        q.MatchAll()
                    )
                .From((page - 1) * pageSize)
                .Size(pageSize));

            // Empty string stands for the query, as in the other match-all methods.
            return ApplicationSearchResponse(result, "", page, pageSize);
        }

        /// <summary>
        /// Returns Application results.
        /// </summary>
        /// <param name="query">The text to search on.</param>
        /// <param name="page">The page to display.</param>
        /// <param name="pageSize">Number of items returned.</param>
        /// <returns>SearchResponse object.</returns>
        public SearchResponse SearchApplication(string query, int page, int pageSize)
        {
            // Type of query to use
            Nest.TextQueryType queryType = Nest.TextQueryType.BestFields;
            // Same quote rule as the other text searches; query must not be null.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                queryType = Nest.TextQueryType.Phrase;
            }

            // page 1 gives from 0, page 2 with pageSize 10 gives from 10.
            int from = (page - 1) * pageSize;

            // Main search fields
            Fields searchFields = new Field("_primarySearch", boost: PRIMARYBOOST)
                .And("_secondarySearch", boost: SECONDARYBOOST)
                .And("_regularSearch", boost: REGULARBOOST);

            // Main queries
            var MainQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = queryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };
            // Added to the must list only for unquoted queries.
            var ShouldQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = Nest.TextQueryType.CrossFields,
                Query = query
            };
            // Optional clause with no boost; only raises scores where one field holds all terms.
            var PremiumQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = Nest.TextQueryType.BestFields,
                Query = query,
                Operator = Nest.Operator.And
            };

            // No filter clauses here: applications are narrowed only by the text and weighted by
            // the date decay.
            var mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(MainQuery);
            mustQueryContainerList.Add(DateScoreQuery());
            if (queryType != Nest.TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(ShouldQuery);
            }

            var shouldQueryContainerArray = new List<QueryContainer>
            {
                PremiumQuery
            };

            // No sort is given, so Elasticsearch orders hits by relevance score alone.
            var result = EsClient.Search<Application>(
                s => s.Index("apps").Query(q =>
                    q.Bool(b =>
                        b.Must(mustQueryContainerList.ToArray())
                        .Should(shouldQueryContainerArray.ToArray())
                    )
                )
                .Highlight(h => h
                    .PreTags("<b>")
                    .PostTags("</b>")
                    .Fields(
                        f => f.Field("*")
                    )
                )
                .From(from)
                .Size(pageSize));

            // The typed response and the original query go to the application response builder.
            return ApplicationSearchResponse(result, query, page, pageSize);
        }
        #endregion

        #region BlogPost
        /// <summary>
        /// Returns BlogPosts results.
        /// </summary>
        /// <param name="AppId">The application whose blog posts are searched.</param>
        /// <param name="filter">Filter document types. (@public, Wiki, Blogpost, people)</param>
        /// <param name="page">The page to display.</param>
        /// <param name="pageSize">Number of items returned.</param>
        /// <returns>SearchResponse object.</returns>
        public SearchResponse MatchAllBlogPost(int AppId, SearchFilter filter, int page, int pageSize)
        {
            // AppId 30 maps to the bare "blogposts" index, any other id is appended, e.g. 12 gives
            // "blogposts12".
            string indexName = string.Format("blogposts{0}", AppId == 30 ? "" : AppId.ToString());
            var result = FilteredMatchAllBlogPost(indexName, filter, page, pageSize);
            // The filter and typed result go to the blog post response builder with an empty query
            // string.
            return BlogPostSearchResponse(filter, result, "", page, pageSize);
        }
        #endregion

    }
}
