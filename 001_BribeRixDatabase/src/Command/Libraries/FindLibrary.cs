/*
 * Loads one posted library item by id from a per-instance Library table, or null when nothing
 * matches. The constructor stores the repository, the instance id and the item id. getQuery picks
 * the table name from AppID, getParameters binds @ItemID, and Result runs the query through the
 * base command's results() and maps the first row. The Timestamp column is clamped between
 * Constants.LowerBoundAcceptableDate and the current server time.
 */
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using System.Data.SqlClient;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Libraries
{
    public class FindLibrary : BaseCommand
    {
        /// <summary>
        /// Chooses the table: 12 selects the unsuffixed Library table, and any other value is
        /// appended to the name.
        /// </summary>
        protected int AppID;
        protected int ItemID;

        public FindLibrary(IRepository Repository, int AppID, int ItemID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.ItemID = ItemID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] {
                new SqlParameter("@ItemID", ItemID)
            };
        }
        public override string getQuery()
        {
            string suffix = string.Empty;
            // Example: AppID 12 leaves the suffix empty and the query reads Library, while AppID 5
            // reads Library5. The value goes into the SQL text rather than a parameter because a
            // table name cannot be bound.
            if (AppID != 12)
                suffix = AppID.ToString();
            
            // The CASE is checked top to bottom and the first match wins. A NULL DateEntered
            // becomes the lower bound, an in-range value is kept, a future value becomes now and
            // an older value becomes the lower bound. SMALLDATETIME keeps only whole minutes. Only
            // rows with Post = 'yes' are found, so an unposted item yields null.
            return string.Format(
            @"SELECT ID as Id, UserID, Title, Location, Description, " +
            " CASE WHEN DateEntered IS NULL THEN CAST('" + Constants.LowerBoundAcceptableDate + "' AS SMALLDATETIME) " +
            " WHEN DateEntered BETWEEN '" + Constants.LowerBoundAcceptableDate + "' and GETDATE() THEN CAST(DateEntered AS SMALLDATETIME) " +
            " WHEN DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) " +
            " WHEN DateEntered < '" + Constants.LowerBoundAcceptableDate + "' THEN CAST('" + Constants.LowerBoundAcceptableDate + "' AS SMALLDATETIME) " +
            " ELSE CAST(GETDATE() AS SMALLDATETIME) " +
            " END as Timestamp, " +
            " Auth_FirstName, Auth_LastName, Auth_FirstName + ' ' + Auth_LastName AS LibraryAuthor, Post, Catalogue_Num, Reference_Num, Library_Num" +
            " FROM Library{0} WHERE Post = 'yes' and ID = @ItemID", suffix);
        }
        public Library Result()
        {
            Library model = new Library();
            // Only the first row is used: the mapper receives the command rather than r, and the
            // model is returned at once. With no rows the loop body never runs, and null is
            // returned.
            foreach (var r in results())
            {
                LibraryMapper.From(model, this);
                return model;
            }

            return null;
        }
    }
}
