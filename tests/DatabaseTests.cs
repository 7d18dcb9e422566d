/*
 * Checks the database commands against a fresh database for each test. Each test inserts the rows
 * it needs with TestDatabase.Run or AddAppTables, builds a command on db.Repository with its
 * arguments, calls execute() and then reads Result(). The rows are picked to reach edge cases:
 * dates that get clamped, the case of the Post flag, tables belonging to one application, and
 * category chains. The paging test instead wraps a command in PagedByIDAdapter and runs the
 * wrapper through the repository. It then reads the page from the inner command and the total from
 * the adapter.
 */
using BribeRix.Database.Adapter;
using BribeRix.Database.Command.AppSettings;
using BribeRix.Database.Command.Apps;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.BulkIndexTasks;
using BribeRix.Database.Command.Events;
using BribeRix.Database.Command.Forms;
using BribeRix.Database.Command.Forums;
using BribeRix.Database.Command.People;
using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace BribeRix.Tests
{
    /// <summary>
    /// The commands run by Repository on a SQLite database made from schema.sql.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets an empty
        /// database of its own, and Dispose releases it.
        /// </summary>
        private readonly TestDatabase db = new TestDatabase();

        public void Dispose() => db.Dispose();

        [Fact]
        public void ListForumGivesPostedThreadsWithTheirDatesClamped()
        {
            // Row 1 lies before the lower bound, row 2 lies in the future, row 3 gets a revised
            // date below, and row 4 is a draft. Row 2's Post is 'YES' in upper case, yet the
            // assertions expect it in the result.
            db.Run(@"INSERT INTO Forum (ID, UserID, CategoryID, ThreadTitle, Thread, DateEntered, Post) VALUES
                (1, 3, 4, 'Old thread', 'Before the lower bound', '1980-05-01 10:00:00', 'yes'),
                (2, 3, 4, 'Future thread', 'After now', '2999-01-01 10:00:00', 'YES'),
                (3, 3, 4, 'Revised thread', 'Revised date wins', '2020-01-01 10:00:00', 'yes'),
                (4, 3, 4, 'Draft', 'Not posted', '2020-01-01 10:00:00', 'no')");
            // Row 3 now has a DateRevised, and the expected timestamp comes from it, not from
            // DateEntered.
            db.Run("UPDATE Forum SET DateRevised = '2021-03-05 15:07:20' WHERE ID = 3");

            var threads = new ListForum(db.Repository, 16);
            Assert.True(threads.execute());
            var list = threads.Result().OrderBy(f => f.Id).ToList();

            // Only the draft, Post 'no', is left out.
            Assert.Equal(new[] { 1, 2, 3 }, list.Select(f => f.Id));
            Assert.Equal("Old thread", list[0].Title);
            // The 1980 date comes back as this fixed lower bound, compared in local time.
            Assert.Equal(new DateTime(1990, 1, 1, 1, 0, 0), list[0].Timestamp.ToLocalTime());
            // The year-2999 date comes back as about the current time, so the check allows two
            // minutes either way for the test's run time.
            Assert.InRange(list[1].Timestamp.ToLocalTime(), DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(2));
            // The seconds are dropped: 15:07:20 is stored and 15:07:00 is read back.
            Assert.Equal(new DateTime(2021, 3, 5, 15, 7, 0), list[2].Timestamp.ToLocalTime());
        }

        [Fact]
        public void FindEventReadsTheTableOfItsApplication()
        {
            // AddAppTables creates Events42, so the picnic row exists only in that application's
            // table.
            db.AddAppTables("Events", 42);
            db.Run(@"INSERT INTO Events42 (ID, UserID, Title, OneLineDesc, Description, DateEntered, CategoryID, Post)
                VALUES (5, 3, 'Picnic', 'Summer picnic', 'In the park', '2020-06-01 12:00:00', 2, 'yes')");

            var other = new FindEvent(db.Repository, 42, 5);
            other.execute();
            var picnic = other.Result();
            // With application 9 the command reads a table where the picnic row was never
            // inserted, so Result() is null.
            var fromDefault = new FindEvent(db.Repository, 9, 5);
            fromDefault.execute();

            Assert.Equal("Picnic", picnic.Title);
            Assert.Equal(2, picnic.CategoryID);
            Assert.Null(fromDefault.Result());
        }

        [Fact]
        public void ListFormCategoriesWalksUpToTheRootCategory()
        {
            // The chain goes Leave (3), whose parent is 2, then Human resources, whose parent is
            // 1, then Root, whose ParentID is 0. Category 4 is not on that path, and the result
            // lists the root first.
            db.Run(@"INSERT INTO FormCategories (CategoryID, Category, ParentID) VALUES (1, 'Root', 0), (2, 'Human resources', 1), (3, 'Leave', 2), (4, 'Other', 1);
                     INSERT INTO Form (FormID, CategoryID, Title, Deleted) VALUES (7, 3, 'Holiday request', 0)");

            var categories = new ListFormCategories(db.Repository, 7);
            categories.execute();

            Assert.Equal(new[] { "Root", "Human resources", "Leave" }, categories.Result().Select(c => c.Name));
        }

        [Fact]
        public void AddAndChangeCommandsGiveBackTheStoredRow()
        {
            // The 789 milliseconds are not kept: the stored TaskStart asserted below ends at whole
            // seconds.
            var start = new DateTime(2024, 2, 3, 10, 15, 30, 789);
            var add = new AddBulkIndexTask(db.Repository, "all", start);
            Assert.True(add.execute());
            var task = add.Result();
            // The second task gets the next ID, task.ID + 1.
            var second = new AddBulkIndexTask(db.Repository, "forum", start);
            second.execute();

            var history = new AddBulkIndexTaskHistory(db.Repository, task.ID, 16, 12, "etag", "", 0);
            history.execute();
            // This history points at the second task, has a null ETag and is added after the first
            // one. Both use 16, the asset that FindLastBulkIndexTaskHistoryForAsset is asked
            // about, so this row is the one it returns.
            var retry = new AddBulkIndexTaskHistory(db.Repository, task.ID + 1, 16, 0, null, "failed", 1);
            Assert.True(retry.execute());
            var last = new FindLastBulkIndexTaskHistoryForAsset(db.Repository, 16);
            last.execute();

            var change = new ChangeAppSetting(db.Repository, "intranetroot", "http://portal");
            change.execute();
            var changed = change.Result();
            // The name differs only in case from the one changed above, yet the find must return
            // the changed value.
            var find = new FindAppSetting(db.Repository, "IntranetRoot");
            find.execute();

            Assert.Equal("all", task.Type);
            Assert.Equal(new DateTime(2024, 2, 3, 10, 15, 30), task.TaskStart);
            Assert.Equal(task.ID + 1, second.Result().ID);
            Assert.Equal(task.ID, history.Result().BulkIndexTaskID);
            Assert.Equal("etag", history.Result().ETag);
            Assert.Equal(task.ID + 1, last.Result().BulkIndexTaskID);
            Assert.Null(last.Result().ETag);
            Assert.Equal("http://portal", changed.Value);
            Assert.Equal("http://portal", find.Result().Value);
        }

        [Fact]
        public void ListPeopleGivesEveryPersonWithAProfile()
        {
            // Person 3 has no UserProfile row and must be left out. The names are sorted before
            // comparing, because the command's order is not asserted.
            db.Run(@"INSERT INTO Person (PersonID, FirstName, LastName) VALUES (1, 'Ada', 'Lovelace'), (2, 'Alan', 'Turing'), (3, 'No', 'Profile');
                     INSERT INTO UserProfile (UserID, PersonID, Username, UserDisabled) VALUES (10, 1, 'ada', 0), (20, 2, 'alan', 0)");

            var people = new ListPeople(db.Repository);
            people.execute();

            Assert.Equal(new[] { "Ada", "Alan" }, people.Result().Select(p => p.FirstName).OrderBy(n => n));
        }

        [Fact]
        public void PagedByIDAdapterGivesOnePageAndTheTotal()
        {
            for (int id = 1; id <= 5; id++)
                db.Run("INSERT INTO Forum (ID, ThreadTitle, DateEntered, Post) VALUES (@ID, @ThreadTitle, '2020-01-01 10:00:00', 'yes')",
                    new SqlParameter("@ID", id), new SqlParameter("@ThreadTitle", $"Thread {id}"));

            // With both numbers set to 2, the page of two rows holds IDs 3 and 4, while GetTotal
            // still counts all five rows.
            var page = new PagedByIDAdapter<ListForum>(new ListForum(db.Repository, 16), 2, 2);
            // The adapter is run by the repository, not by its own execute().
            db.Repository.execute(page);

            Assert.Equal(5, page.GetTotal());
            Assert.Equal(new[] { 3, 4 }, page.InnerCommand().Result().Select(f => f.Id));
        }

        [Fact]
        public void AppBuilderFieldsFormatEachFieldByItsColumnType()
        {
            // FIELD7 is an INT, FIELD8 is a DATETIME, and FIELD9 is left null. The results are
            // "42", "March 05, 2021 at 3:07PM" and "" respectively.
            db.Run(@"ALTER TABLE AppbuilderData ADD FIELD7 INT;
                     ALTER TABLE AppbuilderData ADD FIELD8 DATETIME;
                     ALTER TABLE AppbuilderData ADD FIELD9 NVARCHAR(MAX);
                     INSERT INTO AppbuilderData (ID, Title, Post, FIELD7, FIELD8) VALUES (1, 'Item', 'yes', 42, '2021-03-05 15:07:00')");

            var fields = new AppBuilderFields(db.Repository, 31, 1);
            fields.execute();
            var values = fields.Result();

            Assert.Equal("42", values["FIELD7"]);
            Assert.Equal("March 05, 2021 at 3:07PM", values["FIELD8"]);
            Assert.Equal("", values["FIELD9"]);
        }
    }
}
