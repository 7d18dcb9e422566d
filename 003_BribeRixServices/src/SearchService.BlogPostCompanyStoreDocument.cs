/*
 * Builds and runs Elasticsearch queries through the NEST client for three kinds of record: blog
 * posts, company stores and AppBuilder documents. Each kind has a filter-only variant and a
 * free-text variant. A public entry point picks the index name, calls a private builder that
 * assembles the query, and passes the raw response to a per-type mapper together with the filter,
 * query text and paging values. Every builder requires DateScoreQuery and adds author, tag, time
 * (and, for documents, site) clauses only when the filter sets them. Results are sorted by score,
 * then newest timestamp, highlighted in bold on all fields, and paged with from/size. EsClient and
 * the boost constants are shared members of the partial class.
 */
using System;
using Nest;
using BribeRix.Models;
using System.Collections.Generic;

namespace BribeRix.Services
{
    public partial class SearchService : ISearchService
    {
        #region Private BlogPost
        /// <summary>
        /// Filter-only blog post search: no text is matched, so relevance comes only from the
        /// DateScoreQuery clause plus whichever filter clauses are present, all of them required.
        /// </summary>
        private ISearchResponse<BlogPost> FilteredMatchAllBlogPost(string indexName, SearchFilter filter, int page, int pageSize)
        {
            var authorQueryContainer = new QueryContainer();
            // Page numbers count from 1, so page 1 starts at hit 0 and page 3 with a pageSize of
            // 20 starts at hit 40.
            int from = (page - 1) * pageSize;

            // Built even when Author is null (a null int? prints as an empty string), but the
            // clause is only added below when Author has a value, so that empty text never reaches
            // the query.
            authorQueryContainer = new MatchQuery { Field = "userID", Query = filter.Author.ToString() };

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();

            // DateScoreQuery goes in first and unconditionally, so every search of this kind
            // requires it regardless of which filters are set.
            mustQueryContainerList.Add(DateScoreQuery());
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQueryContainer);
            }
            // Tags are joined with spaces into one match query, which by Elasticsearch's default
            // OR operator accepts a post carrying any of them; ["news","events"] becomes "news
            // events". A null or empty array adds no tag restriction.
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            // A time filter is only added when one is supplied; otherwise results are not limited
            // by date.
            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            // Score ranks first and timestamp breaks ties, so equally scored hits come back newest
            // first.
            var sortDescriptor = new SortDescriptor<BlogPost>()
                .Field("_score", SortOrder.Descending)
                .Field("timestamp", SortOrder.Descending);

            // All collected clauses go into the bool's must list, so a hit has to satisfy every
            // one. Highlighting covers all fields and wraps matched terms in <b></b>.
            return EsClient.Search<BlogPost>(s => s
                .Index(indexName)
                .Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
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
                .Size(pageSize)
            );
        }
        /// <summary>
        /// Text search entry point for blog posts; the caller's query string is handed on to the
        /// mapper so it can be reported with the results.
        /// </summary>
        public SearchResponse SearchBlogPost(int AppId, string query, SearchFilter filter, int page, int pageSize)
        {
            // AppId 30 maps to the bare "blogposts" index and any other id is appended, so 7 gives
            // "blogposts7".
            string indexName = $"blogposts{(AppId == 30 ? "" : AppId.ToString())}";
            ISearchResponse<BlogPost> response = FilteredSearchBlogPost(indexName, query, filter, page, pageSize);
            return BlogPostSearchResponse(filter, response, query, page, pageSize);
        }

        /// <summary>
        /// Text search over blog posts, combining up to three multi-match queries on the same
        /// boosted fields with the filter clauses. Query must not be null, because StartsWith and
        /// EndsWith are called on it.
        /// </summary>
        private ISearchResponse<BlogPost> FilteredSearchBlogPost(string indexName, string query, SearchFilter filter, int page, int pageSize)
        {
            var type = TextQueryType.BestFields;

            // A query wrapped in double quotes, such as "red car" with its quotes, switches the
            // main query to phrase matching, so the words must appear together and in order. The
            // quotes stay in the text sent to Elasticsearch.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                type = TextQueryType.Phrase;
            }

            // Each of the three search fields carries its own boost, so a hit in the primary field
            // weighs more or less than one in the secondary or regular field as those constants
            // decide.
            var fields = new Field("_primarySearch", PRIMARYBOOST)
                        .And("_secondarySearch", SECONDARYBOOST)
                        .And("_regularSearch", REGULARBOOST);

            int from = (page - 1) * pageSize;

            var authorQueryContainer = new QueryContainer();

            authorQueryContainer = new MatchQuery { Field = "userID", Query = filter.Author.ToString() };

            // The main query is required and carries MAINQUERYBOOST, so its score dominates the
            // ranking. Its type is phrase or best-fields as chosen above.
            var mainQueryContainer = new MultiMatchQuery
            {
                Boost = MAINQUERYBOOST,
                Fields = fields,
                Type = type,
                Query = query
            };

            // Cross-fields scores the terms as if the three fields were one combined field, so a
            // query whose words are spread across fields can still match.
            var phrasePrefixMatchQueryContainer = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            // Best-fields with the AND operator only matches when every query term appears in a
            // single field. It is used as a should clause below, so it raises the score of such
            // hits without excluding others.
            var mustMatchQueryContainer = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            List<QueryContainer> shouldQueryContainerList = new List<QueryContainer>();

            mustQueryContainerList.Add(mainQueryContainer);
            mustQueryContainerList.Add(DateScoreQuery());
            // For a quoted phrase the cross-fields clause is left out, because it is required and
            // would otherwise add a looser term match as a second condition next to the phrase.
            if (type != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(phrasePrefixMatchQueryContainer);
            }
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQueryContainer);
            }

            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            var sortDescriptor = new SortDescriptor<BlogPost>()
                .Field("_score", SortOrder.Descending)
                .Field("timestamp", SortOrder.Descending);


            // The single should clause is optional because must clauses are present; it only adds
            // to the score of documents that contain every query term in one field.
            shouldQueryContainerList.Add(mustMatchQueryContainer);

            // Must clauses decide which documents match and should clauses only change their
            // order; paging, sorting and highlighting are the same as in the filter-only search.
            return EsClient.Search<BlogPost>(s => s
                .Index(indexName)
                .Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
                        .Should(shouldQueryContainerList.ToArray())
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
                .Size(pageSize)
            );

        }
        #endregion

        #region Private CompanyStore
        /// <summary>
        /// AppId 29 maps to the "companystores" index, and other ids are appended, so 5 gives
        /// "companystore5". An empty string is passed as the query because no text search is made.
        /// </summary>
        public SearchResponse MatchAllCompanyStore(int AppId, SearchFilter filter, int page, int pageSize)
        {
            string indexName = $"companystore{(AppId == 29 ? "s" : AppId.ToString())}";
            ISearchResponse<CompanyStore> response = FilteredMatchAllCompanyStore(indexName, filter, page, pageSize);
            return CompanyStoreSearchResponse(filter, response, "", page, pageSize);
        }
        /// <summary>
        /// Same clause list, sort, highlight and paging as the filter-only blog post search, but
        /// run against CompanyStore documents in the given index.
        /// </summary>
        private ISearchResponse<CompanyStore> FilteredMatchAllCompanyStore(string indexName, SearchFilter filter, int page, int pageSize)
        {
            var authorQueryContainer = new QueryContainer();

            int from = (page - 1) * pageSize;

            authorQueryContainer = new MatchQuery { Field = "userID", Query = filter.Author.ToString() };

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();

            mustQueryContainerList.Add(DateScoreQuery());


            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQueryContainer);
            }
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            var sortDescriptor = new SortDescriptor<CompanyStore>()
                .Field("_score", SortOrder.Descending)
                .Field("timestamp", SortOrder.Descending);

            return EsClient.Search<CompanyStore>(s => s
                .Index(indexName)
                .Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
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
                .Size(pageSize)
            );
        }
        /// <summary>
        /// Text search entry point for company stores; the index name follows the same rule as
        /// MatchAllCompanyStore.
        /// </summary>
        public SearchResponse SearchCompanyStore(int AppId, string query, SearchFilter filter, int page, int pageSize)
        {
            // AppId 29 yields "companystores"; any other id is appended to "companystore", so 12
            // gives "companystore12".
            string indexName = $"companystore{(AppId == 29 ? "s" : AppId.ToString())}";
            ISearchResponse<CompanyStore> response = FilteredSearchCompanyStore(indexName, query, filter, page, pageSize);
            return CompanyStoreSearchResponse(filter, response, query, page, pageSize);
        }
        /// <summary>
        /// Builds the same three multi-match queries and filter clauses as the blog post text
        /// search, typed to CompanyStore.
        /// </summary>
        private ISearchResponse<CompanyStore> FilteredSearchCompanyStore(string indexName, string query, SearchFilter filter, int page, int pageSize)
        {
            var type = TextQueryType.BestFields;

            // Phrase mode again requires the whole query to start and end with a double quote; a
            // quote at only one end keeps best-fields matching.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                type = TextQueryType.Phrase;
            }

            var fields = new Field("_primarySearch", PRIMARYBOOST)
                        .And("_secondarySearch", SECONDARYBOOST)
                        .And("_regularSearch", REGULARBOOST);

            int from = (page - 1) * pageSize;

            var authorQueryContainer = new QueryContainer();

            authorQueryContainer = new MatchQuery { Field = "userID", Query = filter.Author.ToString() };

            var mainQueryContainer = new MultiMatchQuery
            {
                Boost = MAINQUERYBOOST,
                Fields = fields,
                Type = type,
                Query = query
            };

            var phrasePrefixMatchQueryContainer = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            var mustMatchQueryContainer = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            List<QueryContainer> shouldQueryContainerList = new List<QueryContainer>();

            mustQueryContainerList.Add(mainQueryContainer);
            mustQueryContainerList.Add(DateScoreQuery());
            // The cross-fields clause is required only for unquoted queries, matching the blog
            // post search.
            if (type != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(phrasePrefixMatchQueryContainer);
            }
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(authorQueryContainer);
            }

            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            var sortDescriptor = new SortDescriptor<CompanyStore>()
                .Field("_score", SortOrder.Descending)
                .Field("timestamp", SortOrder.Descending);


            // An optional all-terms match that only boosts hits which contain every query word in
            // one field.
            shouldQueryContainerList.Add(mustMatchQueryContainer);

            return EsClient.Search<CompanyStore>(s => s
                .Index(indexName)
                .Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
                        .Should(shouldQueryContainerList.ToArray())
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
                .Size(pageSize)
            );

        }
        #endregion

        #region Private AppBuilder
        /// <summary>
        /// Filter-only document search that takes no AppId; its builder always queries the fixed
        /// "document" index.
        /// </summary>
        public SearchResponse MatchAllDocument(SearchFilter filter, int page, int pageSize)
        {
            ISearchResponse<AppBuilder> response = FilteredMatchAllDocument(filter, page, pageSize);
            return AppBuilderSearchResponse(filter, response, "", page, pageSize);
        }
        /// <summary>
        /// Adds an optional site restriction on parentSiteID to the usual author, tag and time
        /// filters. Each clause is required once added.
        /// </summary>
        private ISearchResponse<AppBuilder> FilteredMatchAllDocument(SearchFilter filter, int page, int pageSize)
        {
            int from = (page - 1) * pageSize;

            var siteQueryContainer = new QueryContainer();
            var authorQueryContainer = new QueryContainer();

            // As with the author, a null Site prints as an empty string here, and the clause is
            // only used when Site has a value.
            siteQueryContainer = new MatchQuery { Field = "parentSiteID", Query = filter.Site.ToString() };
            authorQueryContainer = new MatchQuery { Field = "userID", Query = filter.Author.ToString() };

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();

            mustQueryContainerList.Add(DateScoreQuery());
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
                mustQueryContainerList.Add(new MatchQuery { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            var sortDescriptor = new SortDescriptor<AppBuilder>()
                .Field("_score", SortOrder.Descending)
                .Field("timestamp", SortOrder.Descending);

            // The index name is fixed here, unlike the blog post and company store builders, which
            // take it as a parameter.
            return EsClient.Search<AppBuilder>(s => s
                .Index("document")
                .Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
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
                .Size(pageSize)
            );
        }
        /// <summary>
        /// Text search over the fixed "document" index; the query text is also passed to the
        /// mapper.
        /// </summary>
        public SearchResponse SearchDocument(string query, SearchFilter filter, int page, int pageSize)
        {
            ISearchResponse<AppBuilder> response = FilteredSearchDocument(query, filter, page, pageSize);
            return AppBuilderSearchResponse(filter, response, query, page, pageSize);
        }
        /// <summary>
        /// Same structure as the other text searches, plus the parentSiteID filter and the
        /// attachment content field.
        /// </summary>
        private ISearchResponse<AppBuilder> FilteredSearchDocument(string query, SearchFilter filter, int page, int pageSize)
        {
            var type = TextQueryType.BestFields;

            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                type = TextQueryType.Phrase;
            }

            // attachment.content is added without a boost, so matches inside an attached file's
            // extracted text count at the default weight alongside the boosted fields.
            var fields = new Field("_primarySearch", PRIMARYBOOST)
                        .And("_secondarySearch", SECONDARYBOOST)
                        .And("_regularSearch", REGULARBOOST)
                        .And("attachment.content");

            int from = (page - 1) * pageSize;

            var siteQueryContainer = new QueryContainer();
            var authorQueryContainer = new QueryContainer();

            siteQueryContainer = new MatchQuery { Field = "parentSiteID", Query = filter.Site.ToString() };
            authorQueryContainer = new MatchQuery { Field = "userID", Query = filter.Author.ToString() };

            var mainQueryContainer = new MultiMatchQuery
            {
                Boost = MAINQUERYBOOST,
                Fields = fields,
                Type = type,
                Query = query
            };

            var phrasePrefixMatchQueryContainer = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            var mustMatchQueryContainer = new MultiMatchQuery
            {
                Fields = fields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };

            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            List<QueryContainer> shouldQueryContainerList = new List<QueryContainer>();

            mustQueryContainerList.Add(mainQueryContainer);
            mustQueryContainerList.Add(DateScoreQuery());
            // For a quoted phrase the cross-fields clause is skipped, so the phrase query is the
            // only required text condition.
            if (type != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(phrasePrefixMatchQueryContainer);
            }
            // The site restriction is required only when the filter names a site; otherwise
            // documents from every parentSiteID can match.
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
                mustQueryContainerList.Add(new MatchQuery { Field = "tags", Query = string.Join(" ", filter.Tags) });
            }

            if (filter.Time != null)
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));

            var sortDescriptor = new SortDescriptor<AppBuilder>()
                .Field("_score", SortOrder.Descending)
                .Field("timestamp", SortOrder.Descending);


            // The optional all-terms clause also searches attachment.content, since it shares the
            // same field list.
            shouldQueryContainerList.Add(mustMatchQueryContainer);

            // All must clauses are required and the should clause only raises scores; results are
            // paged from the computed offset.
            return EsClient.Search<AppBuilder>(s => s
                .Index("document")
                .Query(q => q
                    .Bool(b => b
                        .Must(mustQueryContainerList.ToArray())
                        .Should(shouldQueryContainerList.ToArray())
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
                .Size(pageSize)
            );

        }
        /// <summary>
        /// Overload that chooses a documents index from AppId and passes the name to the
        /// index-taking FilteredMatchAllDocument, unlike the parameterless-index overload above,
        /// which always uses "document".
        /// </summary>
        public SearchResponse MatchAllDocument(int AppId, SearchFilter filter, int page, int pageSize)
        {
            // AppId 31 maps to "documents" and any other id is appended, so 4 gives "documents4".
            string indexName = $"documents{(AppId == 31 ? "" : AppId.ToString())}";
            ISearchResponse<AppBuilder> response = FilteredMatchAllDocument(indexName, filter, page, pageSize);
            return AppBuilderSearchResponse(filter, response, "", page, pageSize);
        }
        #endregion
    }
}
