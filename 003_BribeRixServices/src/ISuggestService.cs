/*
 * Declares keyword suggestions, one async method per content type plus SuggestAll. Each takes only
 * the keyword and returns a SearchSuggestResponse task, with no paging, filter or AppId scope.
 */
using BribeRix.Models;
using BribeRix.Models.Suggest;
using Nest;
using Autofac.Extras.DynamicProxy;
using System.Threading.Tasks;
using Serilog;
using Elasticsearch.Net;
using BribeRix.Services.Indexing;

namespace BribeRix.Services
{
    public interface ISuggestService
    {
        /// <summary>
        /// Unscoped suggestion call, the counterpart of MatchAll and SearchAll in the search
        /// service.
        /// </summary>
        Task<SearchSuggestResponse> SuggestAllAsync(string keyword);

        Task<SearchSuggestResponse> SuggestAppBuilderAsync(string keyword);

        Task<SearchSuggestResponse> SuggestApplicationAsync(string keyword);

        Task<SearchSuggestResponse> SuggestBlogPostAsync(string keyword);

        Task<SearchSuggestResponse> SuggestCompanyStoreAsync(string keyword);

        Task<SearchSuggestResponse> SuggestEmployeeAsync(string keyword);

        Task<SearchSuggestResponse> SuggestEventAsync(string keyword);

        Task<SearchSuggestResponse> SuggestFormAsync(string keyword);

        Task<SearchSuggestResponse> SuggestForumAsync(string keyword);

        Task<SearchSuggestResponse> SuggestGraphicAppAsync(string keyword);

        Task<SearchSuggestResponse> SuggestJobAsync(string keyword);

        Task<SearchSuggestResponse> SuggestLibraryAsync(string keyword);

        Task<SearchSuggestResponse> SuggestMarketplaceAsync(string keyword);

        Task<SearchSuggestResponse> SuggestPageAsync(string keyword);

        /// <summary>
        /// Site suggestions take just the keyword, like every other suggest method.
        /// </summary>
        Task<SearchSuggestResponse> SuggestSiteAsync(string keyword);

        /// <summary>
        /// Suggestions for SupportDesk, the name this interface uses where the search service names
        /// Ticket methods.
        /// </summary>
        Task<SearchSuggestResponse> SuggestSupportDeskAsync(string keyword);

        Task<SearchSuggestResponse> SuggestTrainingCalendarAsync(string keyword);

    }
}
