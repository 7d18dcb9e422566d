/*
 * Builds the paged search response returned to callers. It packs the query, its category, a
 * validity flag, the results and the paging figures into one SearchResponse and derives the page
 * count from the total hit count and the page size.
 */
using System;
using Autofac.Extras.DynamicProxy;
using Nest;
using Serilog;
using BribeRix.Services.Interceptors;
using BribeRix.Models;
using Newtonsoft.Json;

namespace BribeRix.Services
{
    public partial class SearchService : ISearchService
    {
        protected static readonly int DECAYSCALE = 365;
        protected static readonly int DECAYOFFSET = 0;
        protected static readonly double DECAYFRACTION = 0.5;
        protected static readonly int DECAYBOOST = 20;
        protected static readonly int PRIMARYBOOST = 20;
        protected static readonly int SECONDARYBOOST = 6;
        protected static readonly int REGULARBOOST = 2;
        protected static readonly int MAINQUERYBOOST = 2;
        protected static readonly int QUERYSTUBBOOST = 5;

        private SearchResponse SearchResponse(string query, Models.Result[] results,
            int page, int pageSize, int total, bool valid, string category = "")

        {
            // Decimal division keeps the fraction so the ceiling below rounds a partial last page
            // up; for example, 45 hits at 10 per page gives 4.5, which becomes 5 pages, and a
            // pageSize of zero throws DivideByZeroException.
            decimal calcPageCount = (decimal)total / pageSize;
            return new SearchResponse
            {
                Query = query,
                Category = category,
                IsValid = valid,
                Page = page,
                PerPage = pageSize,
                PageCount = (int)Math.Ceiling(calcPageCount),
                Total = total,
                SearchResults = results
            };
        }
    }
}
