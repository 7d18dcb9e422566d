/*
 * Checks type-ahead suggestions against content the constructor indexes once per test. Each
 * suggest method gets the first four letters of a known title in lower case. It must return
 * exactly one suggestion entry that echoes the prefix with offset 0 and length 4, with the title
 * among its options. SuggestAllAsync searches across all kinds.
 */
using BribeRix.Models.Suggest;
using BribeRix.Services;
using BribeRix.Services.Indexing;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BribeRix.Tests
{
    /// <summary>
    /// Type-ahead suggestions from what the project's own indexing put into the search cluster stand-in.
    /// </summary>
    public class SuggestTests : IDisposable
    {
        private readonly Cluster cluster = new Cluster();
        private readonly Backend backend = new Backend().WithPortal();

        public SuggestTests()
        {
            // Indexed in the constructor because these tests add no rows of their own.
            backend.Get<ISearchIndexingService>().BulkIndexAll().Wait();
        }

        public void Dispose()
        {
            backend.Dispose();
            cluster.Dispose();
        }

        [Fact]
        public async Task APrefixOfATitleSuggestsItForItsKindAndAcrossAll()
        {
            var suggest = backend.Get<ISuggestService>();
            // Each suggest method paired with a title it must find; SuggestAllAsync is checked
            // with Picnic.
            var kinds = new (Func<string, Task<SearchSuggestResponse>> suggest, string title)[]
            {
                (suggest.SuggestAppBuilderAsync, "Brass gears"), (suggest.SuggestApplicationAsync, "Directory"), (suggest.SuggestBlogPostAsync, "Launch day"),
                (suggest.SuggestCompanyStoreAsync, "Coffee mug"), (suggest.SuggestEmployeeAsync, "Ada Lovelace"), (suggest.SuggestEventAsync, "Picnic"),
                (suggest.SuggestFormAsync, "Holiday request"), (suggest.SuggestForumAsync, "Parking"), (suggest.SuggestGraphicAppAsync, "Company logo"),
                (suggest.SuggestJobAsync, "Engine designer"), (suggest.SuggestLibraryAsync, "Engine notes"), (suggest.SuggestMarketplaceAsync, "Bicycle"),
                (suggest.SuggestPageAsync, "Welcome"), (suggest.SuggestSiteAsync, "Intranet"), (suggest.SuggestSupportDeskAsync, "Printer request"),
                (suggest.SuggestTrainingCalendarAsync, "First aid"), (suggest.SuggestAllAsync, "Picnic")
            };
            foreach (var kind in kinds)
            {
                // "Brass gears" gives "bras". Lower case checks that matching ignores case.
                var prefix = kind.title.Substring(0, 4).ToLower();
                var suggestions = (await kind.suggest(prefix)).Suggestions.ToList();
                // The title is the failure message, so a failing kind names itself.
                Assert.True(suggestions.Count == 1, kind.title);
                var detail = suggestions[0];
                Assert.Equal((prefix, 0, 4), (detail.Text, detail.Offset, detail.Length));
                Assert.Contains(kind.title, detail.Options.Select(o => o.Text));
            }

            // "engine" across all kinds yields exactly three titles, sorted first so the
            // comparison ignores option order.
            var all = (await suggest.SuggestAllAsync("engine")).Suggestions.Single().Options.Select(o => o.Text);
            Assert.Equal(new[] { "Engine designer", "Engine notes", "Engineer" }, all.OrderBy(t => t));
        }

        [Fact]
        public async Task APrefixMatchingNothingGivesNoOptions()
        {
            // A prefix no title starts with still yields one suggestion entry, only with no
            // options.
            var options = (await backend.Get<ISuggestService>().SuggestAllAsync("zebra")).Suggestions.Single().Options;

            Assert.Empty(options);
        }
    }
}
