/*
 * Declares the read side of search: paged queries that each return a SearchResponse, plus a
 * cluster health check. Methods come in pairs per content type: a MatchAll variant lists items
 * without query text, and a Search variant takes the same arguments plus a query string. Some
 * pairs are scoped by an AppId, most take a SearchFilter, and the Application and Site pairs take
 * neither. Document and Event each have an unscoped pair and an AppId-scoped overload pair.
 */
using BribeRix.Models;
using Nest;

namespace BribeRix.Services
{
    public interface ISearchService
    {
        /// <summary>
        /// The only member that takes no arguments, and the only one that returns NEST's
        /// ClusterHealthResponse rather than a SearchResponse.
        /// </summary>
        ClusterHealthResponse ClusterHealth();

        /// <summary>
        /// Unscoped pair over all content. Like every query method here, it ends with page and
        /// pageSize, which select the slice of results returned.
        /// </summary>
        SearchResponse MatchAll(SearchFilter filter, int page, int pageSize);

        SearchResponse SearchAll(string query, SearchFilter filter, int page, int pageSize);

        /// <summary>
        /// AppId-scoped pairs put the application ID first. In the Search variant the query string
        /// comes right after it, ahead of the filter.
        /// </summary>
        SearchResponse MatchAllAppBuilder(int AppId, SearchFilter filter, int page, int pageSize);

        SearchResponse SearchAppBuilder(int AppId, string query, SearchFilter filter, int page, int pageSize);

        /// <summary>
        /// The Application pair, like the Site pair below, has no SearchFilter parameter, only
        /// paging.
        /// </summary>
        SearchResponse MatchAllApplication(int page, int pageSize);

        SearchResponse SearchApplication(string query, int page, int pageSize);

        SearchResponse MatchAllBlogPost(int AppId, SearchFilter filter, int page, int pageSize);

        SearchResponse SearchBlogPost(int AppId, string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllCompanyStore(int AppId, SearchFilter filter, int page, int pageSize);

        SearchResponse SearchCompanyStore(int AppId, string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllDocument(SearchFilter filter, int page, int pageSize);

        SearchResponse SearchDocument(string query, SearchFilter filter, int page, int pageSize);

        /// <summary>
        /// Overloads the unscoped MatchAllDocument with a leading AppId, so a call whose first
        /// argument is an int resolves to this scoped form.
        /// </summary>
        SearchResponse MatchAllDocument(int AppId, SearchFilter filter, int page, int pageSize);

        SearchResponse SearchDocument(int AppId, string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllEmployee(SearchFilter filter, int page, int pageSize);

        SearchResponse SearchEmployee(string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllEvent(SearchFilter filter, int page, int pageSize);

        SearchResponse SearchEvent(string query, SearchFilter filter, int page, int pageSize);

        /// <summary>
        /// Same overload pattern as Document: this AppId-scoped Event pair sits beside the unscoped
        /// one.
        /// </summary>
        SearchResponse MatchAllEvent(int AppId, SearchFilter filter, int page, int pageSize);

        SearchResponse SearchEvent(int AppId, string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllForm(SearchFilter filter, int page, int pageSize);

        SearchResponse SearchForm(string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllForum(int AppId, SearchFilter filter, int page, int pageSize);

        SearchResponse SearchForum(int AppId, string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllGraphicApp(int AppId, SearchFilter filter, int page, int pageSize);

        SearchResponse SearchGraphicApp(int AppId, string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllJob(SearchFilter filter, int page, int pageSize);

        SearchResponse SearchJob(string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllLibrary(int AppId, SearchFilter filter, int page, int pageSize);

        SearchResponse SearchLibrary(int AppId, string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllMarketplace(SearchFilter filter, int page, int pageSize);

        SearchResponse SearchMarketplace(string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllPage(SearchFilter filter, int page, int pageSize);

        SearchResponse SearchPage(string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllSite(int page, int pageSize);

        SearchResponse SearchSite(string query, int page, int pageSize);

        /// <summary>
        /// The Ticket pair is scoped by AppId and filtered like the other per-application types.
        /// </summary>
        SearchResponse MatchAllTicket(int AppId, SearchFilter filter, int page, int pageSize);

        SearchResponse SearchTicket(int AppId, string query, SearchFilter filter, int page, int pageSize);

        SearchResponse MatchAllTrainingCalendar(int AppId, SearchFilter filter, int page, int pageSize);

        SearchResponse SearchTrainingCalendar(int AppId, string query, SearchFilter filter, int page, int pageSize);
    }
}
