/*
 * Serves type-ahead suggestions from Elasticsearch. Every public method fixes an index, alias or
 * wildcard and passes the keyword to SuggestAsync. SuggestAsync sends one search request that asks
 * for no hits and only a completion suggestion on the suggest field, then maps the result into
 * SearchSuggestResponse. Failures and empty answers become an empty suggestion list instead of an
 * exception.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Models.Suggest;
using BribeRix.Services.Interceptors;
using Elasticsearch.Net;
using Nest;
using Nest.JsonNetSerializer;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BribeRix.Services
{
    /// <summary>
    /// Type-ahead suggestions: a completion suggestion on the suggest field of the documents of one kind, read
    /// through the index or alias that kind is searched in, or of every kind.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class SuggestService : ISuggestService
    {
        /// <summary>
        /// This one name is used both as the suggestion's key in the request and response and as
        /// the document field that holds the completion inputs.
        /// </summary>
        protected static readonly string SUGGESTNAME = "suggest";
        /// <summary>
        /// At most 10 options come back per suggestion.
        /// </summary>
        protected static readonly int SUGGESTSIZE = 10;

        protected ElasticClient EsClient;
        protected ILogger Logger;

        public SuggestService(ILogger logger)
        {
            Logger = logger;
            // The client is built here with its own connection to localhost:9200 rather than taken
            // from the container.
            var settings = new ConnectionSettings(new SingleNodeConnectionPool(new Uri("http://localhost:9200")), JsonNetSerializer.Default);
            EsClient = new ElasticClient(settings);
        }

        /// <summary>
        /// "_all" spans every index, so suggestions come from every kind of document at once.
        /// </summary>
        public Task<SearchSuggestResponse> SuggestAllAsync(string keyword) => SuggestAsync("_all", keyword);

        public Task<SearchSuggestResponse> SuggestAppBuilderAsync(string keyword) => SuggestAsync("appbuilder", keyword);

        public Task<SearchSuggestResponse> SuggestApplicationAsync(string keyword) => SuggestAsync("apps", keyword);

        public Task<SearchSuggestResponse> SuggestBlogPostAsync(string keyword) => SuggestAsync("blogpost", keyword);

        public Task<SearchSuggestResponse> SuggestCompanyStoreAsync(string keyword) => SuggestAsync("companystore", keyword);

        public Task<SearchSuggestResponse> SuggestEmployeeAsync(string keyword) => SuggestAsync("employees", keyword);

        /// <summary>
        /// The trailing wildcard spans every index whose name starts with "events".
        /// </summary>
        public Task<SearchSuggestResponse> SuggestEventAsync(string keyword) => SuggestAsync("events*", keyword);

        public Task<SearchSuggestResponse> SuggestFormAsync(string keyword) => SuggestAsync("forms", keyword);

        public Task<SearchSuggestResponse> SuggestForumAsync(string keyword) => SuggestAsync("forum", keyword);

        public Task<SearchSuggestResponse> SuggestGraphicAppAsync(string keyword) => SuggestAsync("graphicapp", keyword);

        public Task<SearchSuggestResponse> SuggestJobAsync(string keyword) => SuggestAsync("jobs", keyword);

        public Task<SearchSuggestResponse> SuggestLibraryAsync(string keyword) => SuggestAsync("library", keyword);

        public Task<SearchSuggestResponse> SuggestMarketplaceAsync(string keyword) => SuggestAsync("marketplaces", keyword);

        public Task<SearchSuggestResponse> SuggestPageAsync(string keyword) => SuggestAsync("pages", keyword);

        public Task<SearchSuggestResponse> SuggestSiteAsync(string keyword) => SuggestAsync("sites", keyword);

        public Task<SearchSuggestResponse> SuggestSupportDeskAsync(string keyword) => SuggestAsync("ticket", keyword);

        public Task<SearchSuggestResponse> SuggestTrainingCalendarAsync(string keyword) => SuggestAsync("trainingcalendar", keyword);

        /// <summary>
        /// An index that doesn't exist yet gives no suggestions rather than an error.
        /// </summary>
        private async Task<SearchSuggestResponse> SuggestAsync(string index, string keyword)
        {
            // Size(0) asks for no hits, so the response carries only the suggestion.
            // SkipDuplicates removes options with the same text.
            var response = await EsClient.SearchAsync<object>(s => s
                .Index(index)
                .Size(0)
                .Suggest(su => su
                    .Completion(SUGGESTNAME, c => c
                        .Prefix(keyword)
                        .Field(SUGGESTNAME)
                        .Size(SUGGESTSIZE)
                        .SkipDuplicates())));

            // An invalid response covers a missing index, and a response without the suggestion
            // key covers an answer with no suggest part. Both give an empty list.
            if (!response.IsValid || response.Suggest == null || !response.Suggest.ContainsKey(SUGGESTNAME))
            {
                Logger.Debug($"No suggestions from {index} for [{keyword}]: {response.DebugInformation}");
                return new SearchSuggestResponse { Suggestions = Enumerable.Empty<SearchSuggestDetail>() };
            }

            // Each entry describes the keyword (text, offset, length) with its options as text and
            // score. Example: keyword "jo" returns one entry with up to 10 options whose inputs
            // start with "jo".
            return new SearchSuggestResponse
            {
                Suggestions = response.Suggest[SUGGESTNAME].Select(s => new SearchSuggestDetail
                {
                    Text = s.Text,
                    Offset = s.Offset,
                    Length = s.Length,
                    Options = s.Options.Select(o => new SearchSuggest { Text = o.Text, Score = o.Score }).ToList()
                }).ToList()
            };
        }
    }
}
