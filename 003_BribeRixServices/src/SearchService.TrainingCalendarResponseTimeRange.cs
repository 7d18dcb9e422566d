/*
 * Turns training-calendar search hits into generic results, each carrying a training link, and
 * wraps them in a paged search response. It also converts a short time-range code into the
 * earliest UTC moment that range covers.
 */
using System; //DateTime
using System.Collections.Generic;
using System.Linq;
using BribeRix.Models;
using Nest;
using Serilog;
using Autofac.Extras.DynamicProxy;
using BribeRix.Services.Interceptors;
using BribeRix.Database;
using BribeRix.Models.Extensions.Mapper;
using Elasticsearch.Net;
using Newtonsoft.Json;

namespace BribeRix.Services
{
    public partial class SearchService : ISearchService
    {
        #region TrainingCalendar
        /// <summary>
        /// Hits are mapped in their returned order, so the response keeps the search engine's
        /// ranking.
        /// </summary>
        private SearchResponse TrainingCalendarSearchResponse(SearchFilter filter, ISearchResponse<TrainingCalendar> result, string query, int page, int pageSize)
        {
            var results = new List<Models.Result>();
            foreach (var item in result.Hits)
            {
                var searchResult = new Models.Result();
                ResultMapper.From(searchResult, item);
                // The link comes from the hit's source document: its app id, category id and own
                // id.
                searchResult.Link = LinkService.TrainingLink(item.Source.AppId, item.Source.CategoryID, item.Source.Id);
                results.Add(searchResult);
            }
            // The total hit count is cast to int before paging.
            return SearchResponse(query, results.ToArray(), page, pageSize, (int)result.Total, result.IsValid, "TrainingCalendar");
        }
        #endregion

        #region 

        /// <summary>
        /// For example, "d" at noon UTC returns noon UTC the previous day.
        /// </summary>
        private DateTime RangeDateTime(string time)
        {
            switch (time)
            {
                case "h":
                    return DateTime.UtcNow.AddHours(-1);
                case "d":
                    return DateTime.UtcNow.AddDays(-1);
                case "ww":
                    return DateTime.UtcNow.AddDays(-7);
                case "m":
                    return DateTime.UtcNow.AddMonths(-1);
                case "yyyy":
                    return DateTime.UtcNow.AddYears(-1);
                // Any other code, null included, returns 1 January 1970 with an unspecified
                // DateTime kind.
                default:
                    return new DateTime(1970, 1, 1);
            }
        }
        #endregion

    }
}
