/*
 * Builds and runs Elasticsearch queries through NEST for documents, employees and events. Each
 * type has a match-all search driven only by a SearchFilter and a free-text search that also
 * scores a query string. Public methods pick the index, call a private Filtered* builder, and hand
 * the raw hit response, filter, query and paging to the per-type response builder
 * (AppBuilderSearchResponse, EmployeeSearchResponse or EventSearchResponse). Each builder shown
 * collects required clauses in a must list that starts with DateScoreQuery, adds author, site, tag
 * and time clauses when the filter sets them, sorts by score then timestamp, highlights all fields
 * and pages with from/size.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BribeRix.Models;
using Nest;
using Elasticsearch.Net;
using Newtonsoft.Json;
using Autofac.Extras.DynamicProxy;
using BribeRix.Services.Interceptors;

namespace BribeRix.Services
{
    public partial class SearchService : ISearchService
    {
        /// <summary>
        /// Match-all variant for a document index, which the caller supplies already resolved. With
        /// no text clause, ranking comes only from DateScoreQuery and whatever filter clauses are
        /// added.
        /// </summary>
        private ISearchResponse<AppBuilder> FilteredMatchAllDocument(string indexName, SearchFilter filter, int page, int pageSize)
        {
            // Pages count from 1, so page 3 with pageSize 20 skips the first 40 hits and returns
            // hits 41 to 60.
            int from = (page - 1) * pageSize;

            // Built before the HasValue check but added to the query only when an author is set,
            // so the empty string a null nullable yields from ToString is never sent.
            var authorMatchQuery = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            var authorQueryContainer = new QueryContainer(authorMatchQuery);

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            // The date score clause is a must in every search, so it adds to the score of every
            // hit and can also limit which hits qualify.
            mustQueryContainerList.Add(DateScoreQuery());

            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQueryContainer);
            }

            // Tags are joined with spaces into one match query, so ["hr","audit"] becomes "hr
            // audit". With the match query's default OR operator, an item carrying any one of the
            // tags passes.
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }

            // The time clause comes from DateTimeFilter and is added only when filter.Time is
            // non-null; otherwise no date range limits the hits.
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }

            var sortDescriptor = new SortDescriptor<AppBuilder>();

            // Relevance is the primary key. Timestamp descending breaks ties, so among hits with
            // equal score the newer ones come first.
            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // The Sort lambda ignores its own descriptor argument and returns the one built above.
            // Highlighting covers every field ("*") and wraps matched terms in <b> and </b> for
            // display.
            return EsClient.Search<AppBuilder>(s => s
                    .Index(indexName)
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray())
                        )
                    )
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                        .PreTags("<b>").PostTags("</b>")
                        .Fields(f => f
                            .Field("*")))
                    .From(from)
                    .Size(pageSize));
        }

        public SearchResponse SearchDocument(int AppId, string query, SearchFilter filter, int page, int pageSize)
        {
            // AppId 31 maps to the bare "documents" index, and any other id is appended to the
            // name, so AppId 7 searches "documents7".
            string indexName = string.Format("documents{0}", AppId == 31 ? "" : AppId.ToString());

            ISearchResponse<AppBuilder> documentSearchResponse = FilteredSearchDocument(indexName, query, filter, page, pageSize);

            // The original filter, query and paging go along with the hits so
            // AppBuilderSearchResponse can shape the shared SearchResponse.
            return AppBuilderSearchResponse(filter, documentSearchResponse, query, page, pageSize);
        }

        private ISearchResponse<AppBuilder> FilteredSearchDocument(string indexName, string query, SearchFilter filter, int page, int pageSize)
        {
            // A query that both starts and ends with a double quote switches the main clause to
            // phrase matching. The quotes are not stripped before the text is sent, and a null
            // query throws at StartsWith.
            TextQueryType textQueryType = TextQueryType.BestFields;   // Contain
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                textQueryType = TextQueryType.Phrase;                  // Exact Phrase
            }
            int from = (page - 1) * pageSize;

            // Document searches cover three boosted search fields plus the attachment text at
            // default weight. The employee and event searches use the same three fields without
            // attachment.content.
            Fields fields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST).And("attachment.content");

            var authorMatchQuery = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            var authorQueryContainer = new QueryContainer(authorMatchQuery);

            // The main clause scores either by the single best-matching field (best_fields) or by
            // requiring the words in order (phrase). MAINQUERYBOOST weights it against the other
            // clauses.
            var mainQueryReal = new MultiMatchQuery
            {
                Fields = fields,
                Type = textQueryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            var mainQuery = new QueryContainer(mainQueryReal);

            // cross_fields treats the listed fields as one combined field, so a query whose terms
            // are split between _primarySearch and _regularSearch still matches. Because this
            // clause is placed in must, it filters hits as well as scoring them.
            var secondaryQueryReal = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            var secondaryQuery = new QueryContainer(secondaryQueryReal);

            // Operator.And requires every query term to appear. Because this clause goes only into
            // the should list, it never removes a hit and only raises the score of hits that
            // contain all the terms.
            var defaultQueryReal = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            var defaultQuery = new QueryContainer(defaultQueryReal);

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mainQuery);
            mustQueryContainerList.Add(DateScoreQuery());

            // Phrase searches skip the cross_fields clause, so a quoted query is constrained by
            // the phrase clause and not also by loose term matching.
            if (textQueryType != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(secondaryQuery);
            }

            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQueryContainer);
            }

            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }

            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }

            var sortDescriptor = new SortDescriptor<AppBuilder>();

            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // When must clauses are present, Elasticsearch treats should clauses as optional score
            // boosts rather than requirements.
            QueryContainer[] shouldQueryContainerArray = new[]
            {
                    defaultQuery
            };

            return EsClient.Search<AppBuilder>(s => s
                    .Index(indexName)
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray())
                            .Should(shouldQueryContainerArray)
                        )
                    )
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                        .PreTags("<b>").PostTags("</b>")
                        .Fields(f => f
                            .Field("*")))
                    .From(from)
                    .Size(pageSize));
        }

        /// <summary>
        /// Employee match-all passes an empty query string to EmployeeSearchResponse because no
        /// text was searched.
        /// </summary>
        public SearchResponse MatchAllEmployee(SearchFilter filter, int page, int pageSize)
        {
            ISearchResponse<Employee> employeeSearchResponse = FilteredMatchAllEmployee(filter, page, pageSize);

            return EmployeeSearchResponse(filter, employeeSearchResponse, "", page, pageSize);
        }

        private ISearchResponse<Employee> FilteredMatchAllEmployee(SearchFilter filter, int page, int pageSize)
        {
            int from = (page - 1) * pageSize;

            // Employees get no author or site clause here; only the date score, tags and time
            // apply.
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(DateScoreQuery());

            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }

            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }

            var sortDescriptor = new SortDescriptor<Employee>();

            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            // Employees are read from the single fixed "employees" index, whereas documents are
            // chosen per application.
            return EsClient.Search<Employee>(s => s.Index("employees")
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray())
                        )
                    )
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                        .PreTags("<b>").PostTags("</b>")
                        .Fields(f => f
                            .Field("*")))
                    .From(from)
                    .Size(pageSize));
        }

        public SearchResponse SearchEmployee(string query, SearchFilter filter, int page, int pageSize)
        {
            ISearchResponse<Employee> employeeSearchResponse = FilteredSearchEmployee(query, filter, page, pageSize);

            return EmployeeSearchResponse(filter, employeeSearchResponse, query, page, pageSize);
        }

        /// <summary>
        /// Uses the same three-clause text scheme as FilteredSearchDocument, but over "employees",
        /// without attachment text and without an author filter.
        /// </summary>
        private ISearchResponse<Employee> FilteredSearchEmployee(string query, SearchFilter filter, int page, int pageSize)
        {
            TextQueryType textQueryType = TextQueryType.BestFields;   // Contain
            // As in the document search, a query wrapped in quotes becomes a phrase search and
            // keeps its quote characters.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                textQueryType = TextQueryType.Phrase;                  // Exact Phrase
            }
            int from = (page - 1) * pageSize;

            // Same boosted field list as the document search, minus attachment.content.
            Fields fields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST);

            var mainQueryReal = new MultiMatchQuery
            {
                Fields = fields,
                Type = textQueryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            var mainQuery = new QueryContainer(mainQueryReal);

            var secondaryQueryReal = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            var secondaryQuery = new QueryContainer(secondaryQueryReal);

            var defaultQueryReal = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            var defaultQuery = new QueryContainer(defaultQueryReal);

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mainQuery);
            mustQueryContainerList.Add(DateScoreQuery());

            // The cross_fields must clause is again dropped for phrase queries, leaving the phrase
            // clause as the only text requirement.
            if (textQueryType != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(secondaryQuery);
            }

            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }

            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }

            var sortDescriptor = new SortDescriptor<Employee>();

            sortDescriptor.Field("_score", SortOrder.Descending);
            sortDescriptor.Field("timestamp", SortOrder.Descending);

            QueryContainer[] shouldQueryContainerArray = new[]
            {
                    defaultQuery
            };

            return EsClient.Search<Employee>(s => s.Index("employees")
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray())
                            .Should(shouldQueryContainerArray)
                        )
                    )
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                        .PreTags("<b>").PostTags("</b>")
                        .Fields(f => f
                            .Field("*")))
                    .From(from)
                    .Size(pageSize));
        }

        /// <summary>
        /// Event match-all that searches the wildcard index pattern instead of one application's
        /// index.
        /// </summary>
        public SearchResponse MatchAllEvent(SearchFilter filter, int page, int pageSize)
        {
            ISearchResponse<Event> eventSearchResponse = FilteredMatchAllEvent(filter, page, pageSize);

            return EventSearchResponse(filter, eventSearchResponse, "", page, pageSize);
        }

        private ISearchResponse<Event> FilteredMatchAllEvent(SearchFilter filter, int page, int pageSize)
        {
            int from = (page - 1) * pageSize;

            // Filters on parentSiteID. Like the author clause, it is always built but added only
            // when filter.Site has a value.
            var siteMatchQuery = new MatchQuery
            {
                Field = "parentSiteID",
                Query = filter.Site.ToString()
            };

            var siteQueryContainer = new QueryContainer(siteMatchQuery);

            var authorMatchQuery = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            var authorQueryContainer = new QueryContainer(authorMatchQuery);

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(DateScoreQuery());

            // Site and author are separate must clauses, so when both are set an event has to
            // match both.
            if (filter.Site.HasValue)
            {
                mustQueryContainerList.Add(siteQueryContainer);
            }

            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQueryContainer);
            }

            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery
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

            // The pattern takes the events of every application.
            return EsClient.Search<Event>(s => s.Index("events*")
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray())
                        )
                    )
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                        .PreTags("<b>").PostTags("</b>")
                        .Fields(f => f
                            .Field("*")))
                    .From(from)
                    .Size(pageSize));
        }

        public SearchResponse SearchEvent(string query, SearchFilter filter, int page, int pageSize)
        {
            // Free-text event hits are shaped by EventSearchResponse, which also receives the
            // query so it can appear in the response.
            ISearchResponse<Event> eventSearchResponse = FilteredSearchEvent(query, filter, page, pageSize);

            return EventSearchResponse(filter, eventSearchResponse, query, page, pageSize);
        }

        /// <summary>
        /// Combines the three text clauses with the site, author, tag and time filters.
        /// </summary>
        private ISearchResponse<Event> FilteredSearchEvent(string query, SearchFilter filter, int page, int pageSize)
        {
            TextQueryType textQueryType = TextQueryType.BestFields;   // Contain
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                textQueryType = TextQueryType.Phrase;                  // Exact Phrase
            }
            int from = (page - 1) * pageSize;

            // Events search the same three boosted fields as employees.
            Fields fields = new Field("_primarySearch", PRIMARYBOOST).And("_secondarySearch", SECONDARYBOOST).And("_regularSearch", REGULARBOOST);

            var siteMatchQuery = new MatchQuery
            {
                Field = "parentSiteID",
                Query = filter.Site.ToString()
            };

            var siteQueryContainer = new QueryContainer(siteMatchQuery);

            var authorMatchQuery = new MatchQuery
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };

            var authorQueryContainer = new QueryContainer(authorMatchQuery);

            var mainQueryReal = new MultiMatchQuery
            {
                Fields = fields,
                Type = textQueryType,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            var mainQuery = new QueryContainer(mainQueryReal);

            var secondaryQueryReal = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            var secondaryQuery = new QueryContainer(secondaryQueryReal);

            var defaultQueryReal = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            var defaultQuery = new QueryContainer(defaultQueryReal);

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mainQuery);
            mustQueryContainerList.Add(DateScoreQuery());

            // A quoted query leaves out the cross_fields clause, as in the other text searches.
            if (textQueryType != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(secondaryQuery);
            }

            // Site and author are checked in the same order as in the match-all event builder,
            // each added only when set.
            if (filter.Site.HasValue)
            {
                mustQueryContainerList.Add(siteQueryContainer);
            }

            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQueryContainer);
            }

            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery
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

            QueryContainer[] shouldQueryContainerArray = new[]
            {
                    defaultQuery
            };

            // "events*" matches every index whose name begins with "events", including the bare
            // "events" index and per-application ones such as "events12".
            return EsClient.Search<Event>(s => s.Index("events*")
                    .Query(q => q
                        .Bool(b => b
                            .Must(mustQueryContainerList.ToArray())
                            .Should(shouldQueryContainerArray)
                        )
                    )
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h
                        .PreTags("<b>").PostTags("</b>")
                        .Fields(f => f
                            .Field("*")))
                    .From(from)
                    .Size(pageSize));
        }

        public SearchResponse MatchAllEvent(int AppId, SearchFilter filter, int page, int pageSize)
        {
            // The literal 09 is the integer 9, so AppId 9 maps to the bare "events" index. Other
            // ids are appended, so AppId 12 reads "events12".
            string indexName = string.Format("events{0}", AppId == 09 ? "" : AppId.ToString());

            // This calls the index-scoped match-all overload, not the three-argument one above.
            ISearchResponse<Event> eventSearchResponse = FilteredMatchAllEvent(indexName, filter, page, pageSize);

            // Uses the same response shaping as the wildcard match-all, with an empty query string
            // because no text was searched.
            return EventSearchResponse(filter, eventSearchResponse, "", page, pageSize);
        }
    }
}
