/*
 * Exercises the search service end to end. Each test fills the database through Backend, runs
 * BulkIndexAll to copy the rows into the cluster, then queries ISearchService and checks titles,
 * categories, links, totals and paging. xUnit builds a new instance for every test, so each test
 * gets its own Cluster and Backend from the field initializers, and Dispose releases both. The
 * constructor adds a second forum on a second site, giving the site, author, tag and forum filters
 * something to tell apart. Rows a test inserts must go in before Rebuild, because the index only
 * holds what existed when Rebuild ran.
 */
using BribeRix.Models;
using BribeRix.Services;
using BribeRix.Services.Indexing;
using Elasticsearch.Net;
using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace BribeRix.Tests
{
    /// <summary>
    /// Searching what the project's own indexing put into the search cluster stand-in.
    /// </summary>
    public class SearchTests : IDisposable
    {
        /// <summary>
        /// Prefix expected on every result link. ServiceTests shows the seeded IntranetRoot setting
        /// holds the same value.
        /// </summary>
        private const string Root = "http://localhost/intranet";
        /// <summary>
        /// Created before the backend in field order, and Dispose tears them down in the reverse
        /// order.
        /// </summary>
        private readonly Cluster cluster = new Cluster();
        private readonly Backend backend = new Backend().WithPortal();
        /// <summary>
        /// A property, not a field, so each access asks the backend's container for the service
        /// again.
        /// </summary>
        private ISearchService Search => backend.Get<ISearchService>();

        public SearchTests()
        {
            // A second forum, application 60 on site 2, with a thread by user 2
            backend.Database.AddAppTables("Forum", 60);
            // Forum60 rows point at categories by CategoryID, so the matching ForumCategories60
            // table is needed too. Both are copies of the default table's CREATE TABLE with 60
            // appended to the name.
            backend.Database.AddAppTables("ForumCategories", 60);
            // Thread 7 in forum 60 is written by user 2 and tagged with tag 6.
            // FiltersNarrowTheHits relies on this thread and on the forum asset 60 of site 2.
            backend.Database.Run(@"INSERT INTO Site (SiteID, homeFlag) VALUES (2, 0);
                INSERT INTO Asset (AssetID, AssetTypeID, ParentSiteID, Title, SiteSearch) VALUES (2, 1, 0, 'Branch office', 0), (60, 2, 2, 'Branch forum', 1);
                INSERT INTO Application (AppID, AppTypeID, Template, Disabled) VALUES (60, 16, 0, 0);
                INSERT INTO ForumCategories60 (CategoryID, Category) VALUES (1, 'Off topic');
                INSERT INTO Forum60 (ID, UserID, CategoryID, ThreadTitle, Thread, DateEntered, Post) VALUES (7, 2, 1, 'Lunch', 'Where to eat', '2020-01-01 09:00:00', 'yes');
                INSERT INTO TagID (ID, MenuID, TagID, CategoryID, ItemID) VALUES (2, 60, 6, 1, 7)");
        }

        public void Dispose()
        {
            // The backend goes first, before the cluster it was created after.
            backend.Dispose();
            cluster.Dispose();
        }

        /// <summary>
        /// Indexes every indexable row and blocks until done. Tests call it after their own inserts
        /// and before searching, because the index is a snapshot of the database at this moment.
        /// </summary>
        private void Rebuild() => backend.Get<ISearchIndexingService>().BulkIndexAll().Wait();

        [Fact]
        public void ClusterHealthAnswers()
        {
            // Needs no Rebuild, since only the cluster's health status is read.
            Assert.Equal(Health.Green, Search.ClusterHealth().Status);
        }

        [Fact]
        public void SearchAllGivesEachHitAsAResult()
        {
            Rebuild();

            // Page 1 of size 10 with an empty filter, so only the query text narrows the hits.
            var response = Search.SearchAll("picnic", new SearchFilter(), 1, 10);

            var picnic = Assert.Single(response.SearchResults);
            Assert.Equal("Event", picnic.Category);
            Assert.Equal("Picnic", picnic.Title);
            // The matched word comes back wrapped in <b> tags, so Text carries the highlighted
            // fragment rather than the raw description.
            Assert.Equal("<b>Picnic</b> in the park", picnic.Text);
            // Runs from the site down through the event's categories; only the keys are compared.
            Assert.Equal(new[] { "Intranet", "Events", "Social", "Outdoor" }, picnic.Breadcrumb.Select(b => b.Key));
            Assert.Equal(Root + "/EventsCalendar/event_view.cfm?MenuID=9&ID=1", picnic.Link);
            Assert.Equal(new DateTime(2020, 1, 1, 9, 0, 0), picnic.LastModifiedDate);
            // TableID is 9, the same number that appears as MenuID in the link.
            Assert.Equal(9, picnic.TableID);
        }

        [Fact]
        public void MatchAllGivesEveryKindWithItsCategoryAndLink()
        {
            Rebuild();

            // A page size of 100 is above the total of 32, so this one page holds every indexed
            // item.
            var response = Search.MatchAll(new SearchFilter(), 1, 100);

            // 32 counts every indexed item of every kind. Adding seed rows anywhere changes it,
            // and the paging test relies on the same number.
            Assert.Equal(32, response.Total);
            // Distinct and ordered, so this checks which 16 categories appear, not how many hits
            // each has. Documents show up as AppbuilderData rather than a category of their own.
            Assert.Equal(new[] { "AppbuilderData", "Application", "BlogPosts", "CompanyStore", "Employee", "Event", "Form", "Forum", "GraphicApp",
                "JobPostings", "Library", "Marketplace", "Page", "SDForm", "Site", "Training" }, response.SearchResults.Select(r => r.Category).Distinct().OrderBy(c => c));
            // Every link must be absolute under the root, those of site 2 included.
            Assert.All(response.SearchResults, r => Assert.StartsWith(Root, r.Link));
        }

        [Fact]
        public void FiltersNarrowTheHits()
        {
            Rebuild();

            // Site = 2 keeps only content on site 2: the constructor's thread and its forum
            // application, in that order.
            Assert.Equal(new[] { "Lunch", "Branch forum" }, Search.MatchAll(new SearchFilter { Site = 2 }, 1, 100).SearchResults.Select(r => r.Title));
            // Author = 2 matches the thread's UserID and leaves out the Branch forum entry.
            Assert.Equal(new[] { "Lunch" }, Search.MatchAll(new SearchFilter { Author = 2 }, 1, 100).SearchResults.Select(r => r.Title));
            // Both words match something, but Tags = {5} keeps only the hit tagged 5, so Lunch
            // (tagged 6) drops out.
            Assert.Equal(new[] { "Parking" }, Search.SearchAll("parking lunch", new SearchFilter { Tags = new[] { 5 } }, 1, 100).SearchResults.Select(r => r.Title));
            // Forum 60 returns only its own thread, none of forum 16's.
            Assert.Equal(new[] { "Lunch" }, Search.MatchAllForum(60, new SearchFilter(), 1, 10).SearchResults.Select(r => r.Title));
        }

        [Fact]
        public void TheTimeCodesGiveTheirWindow()
        {
            // Each age falls just inside one window: under an hour, a day, a week, a month and a
            // year.
            var ages = new[] { TimeSpan.FromMinutes(30), TimeSpan.FromHours(5), TimeSpan.FromDays(3), TimeSpan.FromDays(20), TimeSpan.FromDays(200) };
            // Threads 10 to 14 in the default Forum table, titled Thread 0 to Thread 4, each dated
            // now minus its age.
            for (int i = 0; i < ages.Length; i++)
                backend.Database.Run("INSERT INTO Forum (ID, UserID, CategoryID, ThreadTitle, DateEntered, Post) VALUES (@ID, 1, 1, @ThreadTitle, @DateEntered, 'yes')",
                    new SqlParameter("@ID", 10 + i), new SqlParameter("@ThreadTitle", $"Thread {i}"), new SqlParameter("@DateEntered", DateTime.Now - ages[i]));
            Rebuild();

            // Lazy: the searches run only when Assert.Equal enumerates counts, which is still
            // after Rebuild.
            var counts = new[] { "h", "d", "ww", "m", "yyyy", "all" }.Select(t => Search.MatchAllForum(16, new SearchFilter { Time = t }, 1, 10).Total);

            // Each wider code adds one thread: h finds the 30-minute one, d adds the 5-hour one,
            // and so on to yyyy with 5. "all" also finds a sixth forum 16 thread older than a
            // year.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, counts);
        }

        [Fact]
        public void PagingGivesThePageTheTotalAndThePageCount()
        {
            Rebuild();

            // Pages start at 1, so page 2 of size 7 holds items 8 to 14.
            var second = Search.MatchAll(new SearchFilter(), 2, 7);
            var last = Search.MatchAll(new SearchFilter(), 5, 7);
            var none = Search.MatchAll(new SearchFilter(), 0, 7);

            // 32 items at 7 per page give PageCount 5: four full pages make 28, and a fifth holds
            // the rest.
            Assert.Equal((7, 32, 5), (second.SearchResults.Length, second.Total, second.PageCount));
            // The last page holds the remaining 32 − 28 = 4 items.
            Assert.Equal(4, last.SearchResults.Length);
            // A page past the last gives an empty list rather than an error.
            Assert.Empty(Search.MatchAll(new SearchFilter(), 6, 7).SearchResults);
            // Page 0 is refused: the response is marked invalid and carries no results.
            Assert.False(none.IsValid);
            Assert.Empty(none.SearchResults);
        }

        [Fact]
        public void RecentItemsRankAboveOldOnesAtEqualMatch()
        {
            // Thread 2 in forum 16 is two days old and, like seeded thread 1, matches "bicycles".
            // With an equal match, only recency can put it first.
            backend.Database.Run("INSERT INTO Forum (ID, UserID, CategoryID, ThreadTitle, Thread, DateEntered, Post) VALUES (2, 1, 1, 'Parking', 'Where to park bicycles', @DateEntered, 'yes')",
                new SqlParameter("@DateEntered", DateTime.Now.AddDays(-2)));
            Rebuild();

            // Other kinds are filtered out here, and the forum hits must come newest first.
            Assert.Equal(new[] { 2, 1 }, Search.SearchAll("bicycles", new SearchFilter(), 1, 10).SearchResults.Where(r => r.Category == "Forum").Select(r => r.Id));
            // The forum-only search must give the same order.
            Assert.Equal(new[] { 2, 1 }, Search.SearchForum(16, "bicycles", new SearchFilter(), 1, 10).SearchResults.Select(r => r.Id));
        }

        [Fact]
        public void AHitWhoseLinkCantBeBuiltIsDropped()
        {
            Rebuild();
            // Done after Rebuild, so the cluster still holds the gears item while its row is gone.
            backend.Database.Run("DELETE FROM AppbuilderData WHERE ID = 1");

            var response = Search.SearchAll("gears", new SearchFilter(), 1, 10);

            // The cluster's hit still counts in Total. Without the row, though, no link can be
            // built and the result is left out, so Total is 1 with zero results.
            Assert.Equal(1, response.Total);
            Assert.Empty(response.SearchResults);
        }

        [Fact]
        public void EachKindIsSearchedOnItsOwn()
        {
            // A second "coffee" item with no SubcategoryID, so the coffee searches return more
            // than one hit and must still include "Coffee mug".
            backend.Database.Run("INSERT INTO CompanyStore (Id, UserID, CategoryID, ProductName, Description, DateEntered, Post, DeletionFlag) VALUES (2, 1, 1, 'Coffee filter', 'No subcategory', '2020-01-01 09:00:00', 'yes', 0)");
            Rebuild();
            var filter = new SearchFilter();
            // One row per kind: the category, a title to find, the link path under Root, and a
            // match-all and a text search call. Documents and events appear twice, once across all
            // apps and once for a single app id.
            var searches = new (string category, string title, string link, Func<ISearchService, SearchResponse> matchAll, Func<ISearchService, SearchResponse> search)[]
            {
                ("AppbuilderData", "Brass gears", "/Apps/detail_view.cfm?MenuID=31&ID=1", s => s.MatchAllAppBuilder(31, filter, 1, 10), s => s.SearchAppBuilder(31, "gears", filter, 1, 10)),
                ("Application", "Forum", "/Forum/index.cfm?appID=16", s => s.MatchAllApplication(1, 20), s => s.SearchApplication("discussion", 1, 10)),
                ("BlogPosts", "Launch day", "/Blogs/view.cfm?section=blogs&include=posts&MenuID=30&BlogID=1&PostID=1", s => s.MatchAllBlogPost(30, filter, 1, 10), s => s.SearchBlogPost(30, "launch", filter, 1, 10)),
                ("CompanyStore", "Coffee mug", "/CompanyStore/view.cfm?MenuID=29&CategoryID=1&SubcategoryID=1&ID=1&template=item", s => s.MatchAllCompanyStore(29, filter, 1, 10), s => s.SearchCompanyStore(29, "coffee", filter, 1, 10)),
                ("AppbuilderData", "Travel policy", "/Apps/detail_view.cfm?MenuID=32&ID=1", s => s.MatchAllDocument(filter, 1, 10), s => s.SearchDocument("travel", filter, 1, 10)),
                ("AppbuilderData", "Travel policy", "/Apps/detail_view.cfm?MenuID=32&ID=1", s => s.MatchAllDocument(32, filter, 1, 10), s => s.SearchDocument(32, "travel", filter, 1, 10)),
                ("Employee", "Ada Lovelace", "/EmployeeDirectory/view_detail.cfm?ID=1", s => s.MatchAllEmployee(filter, 1, 10), s => s.SearchEmployee("ada", filter, 1, 10)),
                ("Event", "Picnic", "/EventsCalendar/event_view.cfm?MenuID=9&ID=1", s => s.MatchAllEvent(filter, 1, 10), s => s.SearchEvent("picnic", filter, 1, 10)),
                ("Event", "Picnic", "/EventsCalendar/event_view.cfm?MenuID=9&ID=1", s => s.MatchAllEvent(9, filter, 1, 10), s => s.SearchEvent(9, "picnic", filter, 1, 10)),
                ("Form", "Holiday request", "/forms/viewform.cfm?formID=1", s => s.MatchAllForm(filter, 1, 10), s => s.SearchForm("holiday", filter, 1, 10)),
                ("Forum", "Parking", "/Forum/thread_display.cfm?menuid=16&id=1&CategoryID=1", s => s.MatchAllForum(16, filter, 1, 10), s => s.SearchForum(16, "parking", filter, 1, 10)),
                ("GraphicApp", "Company logo", "/GraphicApp/item.cfm?MenuID=23&CategoryID=1&ID=1", s => s.MatchAllGraphicApp(23, filter, 1, 10), s => s.SearchGraphicApp(23, "logo", filter, 1, 10)),
                ("JobPostings", "Engine designer", "/JobPostings/view_detail.cfm?&ID=1&CategoryID=1", s => s.MatchAllJob(filter, 1, 10), s => s.SearchJob("designer", filter, 1, 10)),
                ("Library", "Engine notes", "/Library/library_view.cfm?MenuID=12&ID=1&CategoryID=0", s => s.MatchAllLibrary(12, filter, 1, 10), s => s.SearchLibrary(12, "notes", filter, 1, 10)),
                ("Marketplace", "Bicycle", "/Marketplace/item_view.cfm?ID=1&CategoryID=1&MenuID=17", s => s.MatchAllMarketplace(filter, 1, 10), s => s.SearchMarketplace("bicycle", filter, 1, 10)),
                ("Page", "Welcome", "/Site/view.cfm?pageID=100", s => s.MatchAllPage(filter, 1, 10), s => s.SearchPage("welcome", filter, 1, 10)),
                ("Site", "Intranet", "/Site/view.cfm?siteID=1", s => s.MatchAllSite(1, 10), s => s.SearchSite("intranet", 1, 10)),
                ("SDForm", "Printer request", "/SupportDesk/view.cfm?appID=27&FormID=1&action=Create", s => s.MatchAllTicket(27, filter, 1, 10), s => s.SearchTicket(27, "printer", filter, 1, 10)),
                ("Training", "First aid", "/Training/view.cfm?menuid=10&CategoryID=1&ID=1&section=course_view", s => s.MatchAllTrainingCalendar(10, filter, 1, 10), s => s.SearchTrainingCalendar(10, "aid", filter, 1, 10)),
            };
            foreach (var kind in searches)
            {
                // Both calls of a kind must return the titled item with the same category and
                // link.
                foreach (var response in new[] { kind.matchAll(Search), kind.search(Search) })
                {
                    // Other hits may come back, but exactly one must carry the title; none or two
                    // make Single throw.
                    var result = response.SearchResults.Single(r => r.Title == kind.title);
                    Assert.Equal(kind.category, result.Category);
                    Assert.Equal(Root + kind.link, result.Link);
                }
            }
        }
    }
}
