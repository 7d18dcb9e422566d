using BribeRix.Database.Command.BulkIndexTasks;
using BribeRix.Models;
using BribeRix.Services;
using BribeRix.Services.Indexing;
using Serilog;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BribeRix.Tests
{
    /// <summary>
    /// Indexing from the test database into the search cluster stand-in, through SearchIndexingService.
    /// </summary>
    public class IndexingTests : IDisposable
    {
        /// <summary>
        /// The portal data holds one item of every kind, so after a full rebuild each of these
        /// indices must hold exactly one document.
        /// </summary>
        private static readonly string[] KindIndices =
        {
            "sites", "pages", "employees", "forms", "jobs", "events", "trainingcalendars", "libraries", "forums",
            "marketplaces", "graphicapps", "sdforms", "companystores", "blogposts", "appbuilderdata", "documents32"
        };

        /// <summary>
        /// Field initializers run in textual order, so the cluster server is started before the
        /// backend is built. Dispose releases them the other way round.
        /// </summary>
        private readonly Cluster cluster = new Cluster();
        private readonly Backend backend = new Backend().WithPortal();
        /// <summary>
        /// The service is resolved from the container at each use. The site test keeps one resolved
        /// instance so that it can index again with the same services.
        /// </summary>
        private ISearchIndexingService Indexing => backend.Get<ISearchIndexingService>();

        public void Dispose()
        {
            backend.Dispose();
            cluster.Dispose();
        }

        /// <summary>
        /// A missing index gives null from Ids, which counts as 0. A deleted index and an emptied
        /// one both read as zero.
        /// </summary>
        private int Count(string index) => cluster.Ids(index)?.Length ?? 0;

        [Fact]
        public async Task FullRebuildIndexesEveryKindAndRecordsTheRun()
        {
            await Indexing.BulkIndexAll();

            // The index name is the failure message, so a failing assertion names the kind that
            // broke.
            foreach (var index in KindIndices)
                Assert.True(cluster.Ids(index)?.Length == 1, index);
            // The singular names read the same documents as "apps" and "pages", through aliases
            // that Ids accepts.
            Assert.Equal(14, Count("apps"));
            Assert.Equal(new[] { "100" }, cluster.Ids("page"));
            Assert.Equal(14, Count("application"));
            // The stored forum document must carry the breadcrumb, suggestion input and tags built
            // from the portal data.
            var forum = cluster.Source("forums", "1");
            Assert.Equal("Intranet", (string)forum["breadcrumb"]["path"][0]["key"]);
            Assert.Equal("Parking", (string)forum["suggest"]["input"][0]);
            Assert.Equal("5", (string)forum["tags"][0]);
            // The full run records one task of type "all" and sets its TaskEnd when it finishes.
            var task = backend.Database.Run("SELECT Type, TaskEnd FROM BulkIndexTask").Rows.Rows[0];
            Assert.Equal("all", task["Type"]);
            Assert.NotEqual(DBNull.Value, task["TaskEnd"]);
            // 14 history rows, each with one item and no errors, match the 14 documents in "apps".
            Assert.Equal(14, backend.Database.Run("SELECT COUNT(*) FROM BulkIndexTaskHistory WHERE ItemCount = 1 AND ErrorCount = 0").Rows.Rows[0][0]);
        }

        [Fact]
        public async Task SiteJobsDeleteAndIndexTheSitesApplications()
        {
            var indexing = Indexing;
            await indexing.BulkIndexAll();

            // Deleting by site empties the application indices but keeps the site's own document.
            await indexing.BulkDeleteAllBySite(1);
            Assert.Equal(0, Count("forums") + Count("events") + Count("documents32"));
            Assert.Equal(1, Count("sites"));

            // the same services index again, into indices created anew with their aliases
            await indexing.BulkIndexAllBySite(1);
            Assert.Equal(new[] { "1" }, cluster.Ids("forums"));
            Assert.Equal(new[] { "1" }, cluster.Ids("documents32"));
            // Each of these 14 alias names must reach exactly one document after the reindex.
            foreach (var alias in new[] { "employee", "form", "job", "event", "trainingcalendar", "library", "forum", "marketplace", "graphicapp", "ticket", "companystore", "blogpost", "appbuilder", "document" })
                Assert.True(Count(alias) == 1, alias);

            // Counting "_all" gives 0 once no index is left.
            await indexing.DeleteAllIndices();
            Assert.Equal(0, Count("_all"));
        }

        [Fact]
        public async Task EachApplicationIsBulkIndexedAndDeletedOnItsOwn()
        {
            // Each entry gives the index to check, then an action that indexes one application and
            // an action that deletes it. Both employee entries delete person 1, the only employee
            // in the portal data.
            var jobs = new (string name, Func<ISearchIndexingService, Task> index, Func<ISearchIndexingService, Task> delete)[]
            {
                ("appbuilderdata", s => s.BulkIndexAppBuilder(31), s => s.BulkDeleteAppBuilder(31)),
                ("documents32", s => s.BulkIndexAppBuilder(32), s => s.BulkDeleteAppBuilder(32)),
                ("companystores", s => s.BulkIndexCompanyStore(29), s => s.BulkDeleteCompanyStore(29)),
                ("events", s => s.BulkIndexEvent(9), s => s.BulkDeleteEvent(9)),
                ("forums", s => s.BulkIndexForum(16), s => s.BulkDeleteForum(16)),
                ("graphicapps", s => s.BulkIndexGraphicApp(23), s => s.BulkDeleteGraphicApp(23)),
                ("jobs", s => s.BulkIndexJob(), s => s.BulkDeleteJob()),
                ("libraries", s => s.BulkIndexLibrary(12), s => s.BulkDeleteLibrary(12)),
                ("marketplaces", s => s.BulkIndexMarketplace(), s => s.BulkDeleteMarketplace()),
                ("sdforms", s => s.BulkIndexSupportDesk(27), s => s.BulkDeleteSupportDesk(27)),
                ("trainingcalendars", s => s.BulkIndexTrainingCalendar(10), s => s.BulkDeleteTrainingCalendar(10)),
                ("blogposts", s => s.BulkIndexByBlog(30, 1), s => s.BulkDeleteByBlog(30, 1)),
                ("employees", s => s.BulkIndexEmployeesByDepartment(1), s => s.DeleteEmployee(1)),
                ("employees", s => s.BulkIndexEmployeesByDivision(1), s => s.DeleteEmployee(1)),
            };
            // The jobs run one after another on the shared cluster, so each delete must leave its
            // index empty. Otherwise the second employee job would start with a leftover document.
            foreach (var job in jobs)
            {
                await job.index(Indexing);
                Assert.True(cluster.Ids(job.name)?.SequenceEqual(new[] { "1" }), job.name);
                // The employee document's _regularSearch text must include the department name.
                if (job.name == "employees")
                    Assert.Contains("Engineering", (string)cluster.Source("employees", "1")["_regularSearch"]);
                await job.delete(Indexing);
                Assert.True(Count(job.name) == 0, job.name);
            }
        }

        [Fact]
        public async Task ArchivedAppBuilderItemsAreIndexedAndDeleted()
        {
            // Item 2 is archived and not posted, while item 1 from the portal data is live. The
            // archived run must index only item 2.
            backend.Database.Run(@"INSERT INTO AppbuilderData (ID, Title, OneLineDesc, CategoryID, UserID, DateEntered, ArchiveDate, Post)
                VALUES (2, 'Old gears', 'Archived supplier', 1, 1, '2019-01-01 09:00:00', '2020-06-01 09:00:00', 'no')");

            await Indexing.BulkIndexArchivedAppBuilder(31);
            Assert.Equal(new[] { "2" }, cluster.Ids("appbuilderdata"));

            await Indexing.BulkDeleteArchivedAppBuilder(31);
            Assert.Equal(0, Count("appbuilderdata"));
        }

        [Fact]
        public async Task EachItemIsIndexedAndDeletedOnItsOwn()
        {
            // Each entry gives the index, the document id to look up, and the actions that index
            // and delete that single item.
            var jobs = new (string name, string id, Func<ISearchIndexingService, Task> index, Func<ISearchIndexingService, Task> delete)[]
            {
                ("sites", "1", s => s.IndexSite(1), s => s.DeleteSite(1)),
                ("pages", "100", s => s.IndexPage(100), s => s.DeletePage(100)),
                ("apps", "16", s => s.IndexApplication(16), s => s.DeleteApplication(16)),
                ("employees", "1", s => s.IndexEmployee(1), s => s.DeleteEmployee(1)),
                ("forms", "1", s => s.IndexForm(1), s => s.DeleteForm(1)),
                ("jobs", "1", s => s.IndexJob(1), s => s.DeleteJob(1)),
                ("events", "1", s => s.IndexEventItem(9, 1), s => s.DeleteEventItem(9, 1)),
                ("trainingcalendars", "1", s => s.IndexTrainingCalendarItem(10, 1), s => s.DeleteTrainingCalendarItem(10, 1)),
                ("libraries", "1", s => s.IndexLibraryItem(12, 1), s => s.DeleteLibraryItem(12, 1)),
                ("forums", "1", s => s.IndexForumItem(16, 1), s => s.DeleteForumItem(16, 1)),
                ("marketplaces", "1", s => s.IndexMarketplaceItem(1), s => s.DeleteMarketplaceItem(1)),
                ("graphicapps", "1", s => s.IndexGraphicAppItem(23, 1), s => s.DeleteGraphicAppItem(23, 1)),
                ("sdforms", "1", s => s.IndexSupportDeskTicket(27, 1), s => s.DeleteSupportDeskTicket(27, 1)),
                ("companystores", "1", s => s.IndexCompanyStoreItem(29, 1), s => s.DeleteCompanyStoreItem(29, 1)),
                ("blogposts", "1", s => s.IndexBlogPost(30, 1), s => s.DeleteBlogPost(30, 1)),
                ("appbuilderdata", "1", s => s.IndexAppBuilderItem(31, 1), s => s.DeleteAppBuilderItem(31, 1)),
                ("documents32", "1", s => s.IndexAppBuilderItem(32, 1), s => s.DeleteAppBuilderItem(32, 1)),
            };
            foreach (var job in jobs)
            {
                await job.index(Indexing);
                // Source is null when the document or index is missing, so a non-null value proves
                // the item was stored and null after the delete proves it is gone.
                Assert.True(cluster.Source(job.name, job.id) != null, job.name);
                await job.delete(Indexing);
                Assert.True(cluster.Source(job.name, job.id) == null, job.name);
            }
        }

        /// <summary>
        /// Writes a text file into the test database's folder and adds a posted forum row that
        /// names it. The id is returned as the string used for document ids.
        /// </summary>
        private string UploadForumFile(int id, string name, string text)
        {
            var folder = backend.Database.Folder;
            // Both settings point at the test folder, so the indexing reads the file written
            // below.
            backend.Database.Run("UPDATE AppSetting SET Value = @Folder WHERE Name IN ('Drive', 'DirectFilePath')", new SqlParameter("@Folder", folder));
            Directory.CreateDirectory(Path.Combine(folder, "Forum\\files16"));
            File.WriteAllText(Path.Combine(folder, "Forum\\files16", name), text);
            backend.Database.Run("INSERT INTO Forum (ID, UserID, CategoryID, ThreadTitle, Thread, FileName, DateEntered, Post) VALUES (@ID, 1, 1, 'Minutes', 'Meeting minutes', @FileName, '2020-01-01 09:00:00', 'yes')",
                new SqlParameter("@ID", id), new SqlParameter("@FileName", name));
            return id.ToString();
        }

        [Fact]
        public async Task AnUploadedFilesTextIsIndexedAsTheAttachment()
        {
            var id = UploadForumFile(2, "minutes.txt", "The board approved the budget");

            await Indexing.IndexForumItem(16, 2);

            var document = cluster.Source("forums", id);
            Assert.Equal("The board approved the budget", (string)document["attachment"]["content"]);
            // The file text is stored under attachment.content, and the document gets no top-level
            // content field.
            Assert.Null(document["content"]);
        }

        [Fact]
        public async Task FilesTooLargeOrOfAnotherExtensionAreNotAttached()
        {
            // The .exe file is refused for its extension.
            UploadForumFile(2, "minutes.exe", "binary");
            // This text is 30 bytes, over the 20-byte limit set next. The limit is set before
            // indexing runs, so it applies to this run.
            UploadForumFile(3, "long.txt", "more than twenty bytes of text");
            backend.Database.Run("UPDATE AppSetting SET Value = '20' WHERE Name = 'ELASTIC_SEARCH_MAX_FILE_SIZE'");

            await Indexing.BulkIndexForum(16);

            // Refused files do not stop indexing: all three threads are stored, just without an
            // attachment.
            Assert.Equal(new[] { "1", "2", "3" }, cluster.Ids("forums"));
            Assert.Null(cluster.Source("forums", "2")["attachment"]);
            Assert.Null(cluster.Source("forums", "3")["attachment"]);
        }

        [Fact]
        public async Task AFailingItemIsCountedWhileTheOthersAreIndexed()
        {
            // Forum thread 2 and job 2 both name category 99, which does not exist, so indexing
            // each of them fails.
            backend.Database.Run(@"INSERT INTO Forum (ID, UserID, CategoryID, ThreadTitle, Thread, DateEntered, Post) VALUES (2, 1, 99, 'Lost', 'No such category', '2020-01-01 09:00:00', 'yes');
                INSERT INTO JobPostings (ID, CategoryID, UserID, Title, DateEntered, Post) VALUES (2, 99, 1, 'Lost', '2020-01-01 09:00:00', 'yes')");

            await Indexing.BulkIndexForum(16);
            await Indexing.BulkIndexJob();

            // The failing items are missing from their indices, and item 1 of each is still there.
            Assert.Equal(new[] { "1" }, cluster.Ids("forums"));
            Assert.Equal(new[] { "1" }, cluster.Ids("jobs"));
            foreach (var assetId in new[] { 16, 8 })
            {
                // Only the first history row of each asset is read. Each must count one indexed
                // item and one error.
                var history = backend.Database.Run("SELECT ItemCount, ErrorCount FROM BulkIndexTaskHistory WHERE AssetID = @AssetID", new SqlParameter("@AssetID", assetId)).Rows.Rows[0];
                Assert.Equal(1, history["ItemCount"]);
                Assert.Equal(1, history["ErrorCount"]);
            }
        }

        [Fact]
        public async Task AnUnchangedApplicationIsSkippedUnlessForced()
        {
            // The forum indexing service is built by hand so that BulkIndexAll can be called with
            // a chosen task. A non-null result means the run indexed, and null means it was
            // skipped.
            var forums = new ForumIndexingService(backend.Get<BribeRix.Database.IRepository>(), backend.Get<ILogger>(), backend.Get<IAppSettingService>(), "forums", 1, 16);
            var add = new AddBulkIndexTask(backend.Get<BribeRix.Database.IRepository>(), "forum", DateTime.Now);
            add.execute();
            var task = add.Result();

            Assert.NotNull(await forums.BulkIndexAll(task));
            // The second run with the same task and unchanged data is skipped.
            Assert.Null(await forums.BulkIndexAll(task));
            task.Force = true;
            // Force makes the run happen even though nothing changed.
            Assert.NotNull(await forums.BulkIndexAll(task));
            task.Force = false;
            backend.Database.Run("UPDATE Forum SET ThreadTitle = 'Parking rules' WHERE ID = 1");
            // Changing a thread's title makes the run happen again without Force.
            Assert.NotNull(await forums.BulkIndexAll(task));
        }

        [Fact]
        public async Task OtherApplicationsOfAKindGetTheirOwnIndex()
        {
            // Application 60 is a second forum with its own Forum60 and ForumCategories60 tables,
            // plus Asset and Application rows below.
            backend.Database.AddAppTables("Forum", 60);
            backend.Database.AddAppTables("ForumCategories", 60);
            backend.Database.Run(@"INSERT INTO Asset (AssetID, AssetTypeID, ParentSiteID, Title, SiteSearch) VALUES (60, 2, 1, 'Second forum', 1);
                INSERT INTO Application (AppID, AppTypeID, Template, Disabled) VALUES (60, 16, 0, 0);
                INSERT INTO ForumCategories60 (CategoryID, Category) VALUES (1, 'Off topic');
                INSERT INTO Forum60 (ID, UserID, CategoryID, ThreadTitle, Thread, DateEntered, Post) VALUES (7, 1, 1, 'Lunch', 'Where to eat', '2020-01-01 09:00:00', 'yes')");

            await Indexing.BulkIndexAll();

            // The second forum gets its own index, forum60, while application 16 keeps forums. The
            // "forum" alias reads the documents of both.
            Assert.Equal(new[] { "7" }, cluster.Ids("forum60"));
            Assert.Equal(new[] { "1" }, cluster.Ids("forums"));
            Assert.Equal(new[] { "1", "7" }, cluster.Ids("forum"));
        }
    }
}
