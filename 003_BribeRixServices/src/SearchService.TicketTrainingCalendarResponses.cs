/*
 * Builds Elasticsearch queries through the NEST client for ticket and training-calendar indexes,
 * and turns the hits of many indexed document types into SearchResponse objects. Public entry
 * points pick an index name from the app id and call a private Filtered* method. That method
 * assembles a bool query, runs it on EsClient and hands the raw response to a *SearchResponse
 * method. Each of those mappers fills one Models.Result per hit through ResultMapper.From and sets
 * its link through LinkService. It then passes the results, paging values, hit total, validity
 * flag and a type label to SearchResponse. The text searches and the match-all search share the
 * same filter, sort, highlight and paging steps.
 */
using System;
using System.Collections.Generic;
using BribeRix.Database;
using BribeRix.Models;
using BribeRix.Models.Extensions.Mapper;
using Nest;
using Serilog;
using System.Linq;

namespace BribeRix.Services
{
    public partial class SearchService : ISearchService
    {
        /// <summary>
        /// Runs a paged full-text search over one ticket index. query must not be null, because
        /// StartsWith and EndsWith are called on it directly. Every clause placed in the must list
        /// below has to match for a ticket to be returned.
        /// </summary>
        private ISearchResponse<Ticket> FilteredSearchTicket(string indexName, string query, SearchFilter filter, int page, int pageSize)
        {
            TextQueryType query_type = TextQueryType.BestFields;
            // A query wrapped in double quotes, such as "\"server down\"", switches the main
            // clause to phrase matching, and the quotes stay inside the query text. A query made
            // of one quote character alone also qualifies, since it both starts and ends with one.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                query_type = TextQueryType.Phrase;
            }

            // Page is 1-based. Page 3 with pageSize 20 gives from = 40, so hits 41 to 60 come
            // back, and page 1 gives 0.
            int from = (page - 1) * pageSize;

            // regular search query
            var searchFields = new Field($"_primarySearch", PRIMARYBOOST)
                .And($"_secondarySearch", SECONDARYBOOST)
                .And($"_regularSearch", REGULARBOOST);

            // Weighs the three search fields by their boost constants, and scales this clause's
            // score by MAINQUERYBOOST.
            QueryContainer mainQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = query_type,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            // secondary regular search query
            QueryContainer phraseMatch = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            // Best-fields matching with the And operator requires every query term within a single
            // field. It is attached only as a should clause in the request, so next to the must
            // clauses it raises the score of such hits without excluding the others.
            QueryContainer rightTrimMatch = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };


            //match field
            QueryContainer userIDFilter = new MatchQuery()
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };


            // Every entry in this list becomes a must clause, so each added filter narrows the
            // result set.
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mainQuery);
            // DateScoreQuery is required on every ticket search, just as it is in the
            // training-calendar searches.
            mustQueryContainerList.Add(DateScoreQuery());


            // Unquoted queries must also match the cross-fields clause, which treats the three
            // fields as one combined field. Quoted queries rely on the phrase clause alone for the
            // text requirement.
            if (query_type != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(phraseMatch);
            }
            // userIDFilter was built above from filter.Author.ToString() whether or not Author is
            // set. It only enters the query here, when Author has a value.
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(userIDFilter);
            }
            // Tags are joined with spaces into one match query, whose default OR operator lets a
            // document with any one of the tags pass. For example, ["a","b"] becomes "a b". A null
            // or empty array adds no clause.
            if (filter.Tags != null && filter.Tags.Length > 0)
            {
                mustQueryContainerList.Add(new MatchQuery
                {
                    Field = "tags",
                    Query = string.Join(" ", filter.Tags)
                });
            }
            // The time clause comes from DateTimeFilter and is added only when Time is set.
            if (filter.Time != null)
            {
                mustQueryContainerList.Add(DateTimeFilter(filter.Time));
            }

            // Hits are ordered by relevance first, and equal scores fall back to the newest
            // timestamp.
            SortDescriptor<Ticket> sortDescriptor = new SortDescriptor<Ticket>().Field(
                    field: "_score",
                    order: SortOrder.Descending)
                .Field(
                    field: "timestamp",
                    order: SortOrder.Descending);

            // Highlighting covers every field and wraps matched text in <b> and </b>, so the hit
            // text carries HTML tags.
            return EsClient.Search<Ticket>(s => s.Index(indexName)
                    .Query(q => q.Bool(b => b.Must(mustQueryContainerList.ToArray()).Should(rightTrimMatch)))
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h.PreTags("<b>").PostTags("</b>").Fields(f => f.Field("*")))
                .From(from)
                .Size(pageSize)
            );
        }
        /// <summary>
        /// Lists training calendars without any text query and passes an empty string as the query
        /// to the response builder.
        /// </summary>
        public SearchResponse MatchAllTrainingCalendar(int AppId, SearchFilter filter, int page, int pageSize)
        {
            // AppId 10 maps to the index "trainingcalendars". Any other id is appended, so 7
            // gives "trainingcalendar7".
            var trainingCalendar = $"trainingcalendar{(AppId == 10 ? "s" : AppId.ToString())}";
            var result = FilteredMatchAllTrainingCalendar(trainingCalendar, filter, page, pageSize);
            return TrainingCalendarSearchResponse(filter, result, "", page, pageSize);
        }

        /// <summary>
        /// The must list starts with DateScoreQuery alone. Without filters, every document in the
        /// index is therefore eligible, and the order comes from that clause's score and then the
        /// timestamp sort.
        /// </summary>
        private ISearchResponse<TrainingCalendar> FilteredMatchAllTrainingCalendar(string indexName, SearchFilter filter, int page, int pageSize)
        {
            // Same 1-based paging as the text searches: page 2 with pageSize 10 starts at hit 10.
            int from = (page - 1) * pageSize;


            //match field
            QueryContainer userIDFilter = new MatchQuery()
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };


            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(DateScoreQuery());


            // The author, tag and time filters follow the same rules as in the text searches.
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(userIDFilter);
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

            SortDescriptor<TrainingCalendar> sortDescriptor = new SortDescriptor<TrainingCalendar>().Field(
                    field: "_score",
                    order: SortOrder.Descending)
                .Field(
                    field: "timestamp",
                    order: SortOrder.Descending);

            // Unlike the text searches, this bool query has only must clauses and no should
            // clause.
            return EsClient.Search<TrainingCalendar>(s => s.Index(indexName)
                    .Query(q => q.Bool(b => b.Must(mustQueryContainerList.ToArray())))
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h.PreTags("<b>").PostTags("</b>").Fields(f => f.Field("*")))
                .From(from)
                .Size(pageSize)
            );
        }
        /// <summary>
        /// Uses the same index naming as MatchAllTrainingCalendar, so AppId 10 maps to
        /// "trainingcalendars".
        /// </summary>
        public SearchResponse SearchTrainingCalendar(int AppId, string query, SearchFilter filter, int page, int pageSize)
        {
            var trainingCalendar = $"trainingcalendar{(AppId == 10 ? "s" : AppId.ToString())}";
            // Both training-calendar entry points share TrainingCalendarSearchResponse, and this
            // one passes the raw query string on to it.
            var result = FilteredSearchTrainingCalendar(trainingCalendar, query, filter, page, pageSize);
            return TrainingCalendarSearchResponse(filter, result, query, page, pageSize);
        }
        /// <summary>
        /// Builds the same query as FilteredSearchTicket but typed for TrainingCalendar, with
        /// attachment.content added to the search fields.
        /// </summary>
        private ISearchResponse<TrainingCalendar> FilteredSearchTrainingCalendar(string indexName, string query, SearchFilter filter, int page, int pageSize)
        {
            TextQueryType query_type = TextQueryType.BestFields;
            // Quoted queries, such as "\"safety course\"", switch the main clause to phrase
            // matching here as well.
            if (query.StartsWith("\"") && query.EndsWith("\""))
            {
                query_type = TextQueryType.Phrase;
            }

            // Page 1 gives from = 0, and page 4 with pageSize 25 gives 75.
            int from = (page - 1) * pageSize;

            // regular search query
            var searchFields = new Field($"_primarySearch", PRIMARYBOOST)
                .And($"_secondarySearch", SECONDARYBOOST)
                .And($"_regularSearch", REGULARBOOST)
                .And("attachment.content");

            // attachment.content has no explicit boost, so it keeps the default weight of 1 while
            // the other three fields use their constants. It is searched by the main, cross-fields
            // and should clauses alike.
            QueryContainer mainQuery = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = query_type,
                Query = query,
                Boost = MAINQUERYBOOST
            };

            // secondary regular search query
            QueryContainer phraseMatch = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = TextQueryType.CrossFields,
                Query = query
            };

            // Scores calendars higher when every term sits in one field, without being required
            // for a match.
            QueryContainer rightTrimMatch = new MultiMatchQuery
            {
                Fields = searchFields,
                Type = TextQueryType.BestFields,
                Query = query,
                Operator = Operator.And
            };


            //match field
            QueryContainer userIDFilter = new MatchQuery()
            {
                Field = "userID",
                Query = filter.Author.ToString()
            };


            // The order of entries here does not change matching, because every must clause has to
            // hold.
            List<QueryContainer> mustQueryContainerList = new List<QueryContainer>();
            mustQueryContainerList.Add(mainQuery);
            mustQueryContainerList.Add(DateScoreQuery());


            // The cross-fields clause is added only for unquoted queries, as in the ticket search.
            if (query_type != TextQueryType.Phrase)
            {
                mustQueryContainerList.Add(phraseMatch);
            }
            if (filter.Author.HasValue)
            {
                mustQueryContainerList.Add(userIDFilter);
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

            SortDescriptor<TrainingCalendar> sortDescriptor = new SortDescriptor<TrainingCalendar>().Field(
                    field: "_score",
                    order: SortOrder.Descending)
                .Field(
                    field: "timestamp",
                    order: SortOrder.Descending);

            // The request shape matches the ticket search: must list, one should clause,
            // score-then-timestamp sort, highlight on every field, and from/size paging.
            return EsClient.Search<TrainingCalendar>(s => s.Index(indexName)
                    .Query(q => q.Bool(b => b.Must(mustQueryContainerList.ToArray()).Should(rightTrimMatch)))
                    .Sort(d => sortDescriptor)
                    .Highlight(h => h.PreTags("<b>").PostTags("</b>").Fields(f => f.Field("*")))
                .From(from)
                .Size(pageSize)
            );
        }
        /// <summary>
        /// Unlike the other mappers, this one puts the link calls in a try block. A hit whose
        /// AppBuilderLink or AppBuilderLinkTarget call throws is left out and the loop moves on.
        /// results can then hold fewer entries than result.Hits, while the total still comes from
        /// the response.
        /// </summary>
        private SearchResponse AppBuilderSearchResponse(SearchFilter filter, ISearchResponse<AppBuilder> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            // Hits are visited in the order the search sort produced, and results keep that order.
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                // ResultMapper.From fills the new result from the hit before its link is set.
                ResultMapper.From(searchResult, hit);
                try
                {
                    // Link and LinkTarget are both set before the result is added, so every kept
                    // AppBuilder result carries both.
                    searchResult.Link = LinkService.AppBuilderLink(hit.Source.AppId, hit.Source.Id);
                    searchResult.LinkTarget = LinkService.AppBuilderLinkTarget(hit.Source.AppId, hit.Source.Id);
                    results.Add(searchResult);
                }
                catch (Exception)
                {
                }
            }
            // result.Total is cast to int, and "AppbuilderData" is the type label handed to
            // SearchResponse.
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "AppbuilderData");
        }
        /// <summary>
        /// Application links are built from the indexed Link value and the id, with no app id
        /// involved.
        /// </summary>
        private SearchResponse ApplicationSearchResponse(ISearchResponse<Application> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);

                searchResult.Link = LinkService.ApplicationLink(hit.Source.Link,hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "Application");
        }
        /// <summary>
        /// Blog post links need the blog id as well as the app id and the post id.
        /// </summary>
        private SearchResponse BlogPostSearchResponse(SearchFilter filter, ISearchResponse<BlogPost> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);
                searchResult.Link = LinkService.BlogPostLink(hit.Source.AppId, hit.Source.BlogID, hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "BlogPost");
        }
        /// <summary>
        /// Store item links combine the app, category, subcategory and item ids.
        /// </summary>
        private SearchResponse CompanyStoreSearchResponse(SearchFilter filter, ISearchResponse<CompanyStore> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);

                // SubCategoryID is nullable; a hit without it links with subcategory 0.
                searchResult.Link = LinkService.CompanyStoreLink(hit.Source.AppId, hit.Source.CategoryID, hit.Source.SubCategoryID.GetValueOrDefault(), hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "CompanyStore");
        }
        /// <summary>
        /// Employee links depend only on the document id.
        /// </summary>
        private SearchResponse EmployeeSearchResponse(SearchFilter filter, ISearchResponse<Employee> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);
                searchResult.Link = LinkService.EmployeeLink(hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "Employee");
        }
        /// <summary>
        /// Event links use the event's app id and id.
        /// </summary>
        private SearchResponse EventSearchResponse(SearchFilter filter, ISearchResponse<Event> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);

                searchResult.Link = LinkService.EventLink(hit.Source.AppId, hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "Event");
        }
        /// <summary>
        /// Form links take the form type id, the id and the stored Link value, in that order.
        /// </summary>
        private SearchResponse FormSearchResponse(SearchFilter filter, ISearchResponse<Form> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);
                searchResult.Link = LinkService.FormLink(hit.Source.FormTypeID, hit.Source.Id, hit.Source.Link);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "Form");
        }
        /// <summary>
        /// Forum links pass the category id after the item id. LibraryLink and MarketplaceLink take
        /// it before the item id.
        /// </summary>
        private SearchResponse ForumSearchResponse(SearchFilter filter, ISearchResponse<Forum> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);

                searchResult.Link = LinkService.ForumLink(hit.Source.AppId, hit.Source.Id, hit.Source.CategoryID);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "Forum");
        }
        /// <summary>
        /// Graphic app links use the app id, category id and id.
        /// </summary>
        private SearchResponse GraphicAppSearchResponse(SearchFilter filter, ISearchResponse<GraphicApp> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);

                searchResult.Link = LinkService.GraphicAppLink(hit.Source.AppId, hit.Source.CategoryID, hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "GraphicApp");
        }
        /// <summary>
        /// Job results are labeled "JobPostings" rather than with the type name.
        /// </summary>
        private SearchResponse JobSearchResponse(SearchFilter filter, ISearchResponse<Models.Job> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);
                searchResult.Link = LinkService.JobLink(hit.Source.CategoryID, hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "JobPostings");
        }
        /// <summary>
        /// Library links use the app id, category id and id, in that order.
        /// </summary>
        private SearchResponse LibrarySearchResponse(SearchFilter filter, ISearchResponse<Library> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);
                searchResult.Link = LinkService.LibraryLink(hit.Source.AppId, hit.Source.CategoryID, hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "Library");
        }
        /// <summary>
        /// Marketplace links are built like library links, with the category id before the item id.
        /// </summary>
        private SearchResponse MarketplaceSearchResponse(SearchFilter filter, ISearchResponse<Marketplace> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);

                searchResult.Link = LinkService.MarketplaceLink(hit.Source.AppId, hit.Source.CategoryID, hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "Marketplace");
        }
      
        /// <summary>
        /// Takes no filter and links each page from its id alone.
        /// </summary>
        private SearchResponse PageSearchResponse(ISearchResponse<Models.Page> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);
                searchResult.Link = LinkService.PageLink(hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "Page");
        }
        /// <summary>
        /// Takes no filter and links each site from its id alone.
        /// </summary>
        private SearchResponse SiteSearchResponse(ISearchResponse<Site> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);
                searchResult.Link = LinkService.SiteLink(hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "Site");
        }
        /// <summary>
        /// Maps the hits returned by FilteredSearchTicket. Links use each ticket's app id and id,
        /// and the results are labeled "Ticket".
        /// </summary>
        private SearchResponse TicketSearchResponse(SearchFilter filter, ISearchResponse<Ticket> result, string query, int page, int pageSize)
        {
            List<Models.Result> results = new List<Models.Result>();
            foreach (var hit in result.Hits)
            {
                Models.Result searchResult = new Models.Result();
                ResultMapper.From(searchResult, hit);
                searchResult.Link = LinkService.TicketLink(hit.Source.AppId, hit.Source.Id);
                results.Add(searchResult);
            }
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "Ticket");
        }
    }
}
