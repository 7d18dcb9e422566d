/*
 * Loads one posted forum thread by ID from the Forum table that AppID selects and maps it into a
 * Forum through ForumMapper. ThreadTitle and Thread are returned under the names Title and
 * Description. Timestamp prefers DateRevised and falls back to DateEntered. Result maps the first
 * matching row and returns null when there is none.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Forums
{
    public class FindForum : BaseCommand
    {
        protected int AppID;
        protected int ForumID;

        public FindForum(IRepository Repository, int AppID, int ForumID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.ForumID = ForumID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@ForumID", ForumID)
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            // Here the bare table is used for AppID 16 rather than 9; any other value is appended,
            // so AppID 3 reads Forum3.
            if (AppID != 16)
            {
                suffix = AppID.ToString();
            }

            // A NULL DateRevised fails its three tests and falls through to the DateEntered ones;
            // for example, DateRevised NULL with DateEntered tomorrow gives GETDATE(). A non-null
            // DateRevised always decides, clamped to the lower bound or to now. Post must equal
            // 'yes', so an unposted thread gives no row.
            return string.Format(@"SELECT 
                                        f.ID as Id, 
                                        f.UserID, 
                                        f.ThreadTitle AS Title, 
                                        f.Thread AS Description, 
                                        DocDesc, 
                                        FileName, 
                                        CASE 
                                            WHEN f.DateRevised BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(f.DateRevised AS SMALLDATETIME) 
                                            WHEN f.DateRevised < '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) 
                                            WHEN f.DateRevised > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) 
                                            WHEN f.DateEntered IS NULL THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) 
                                            WHEN f.DateEntered BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(f.DateEntered AS SMALLDATETIME) 
                                            WHEN f.DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) 
                                            WHEN f.DateEntered < '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) 
                                            ELSE CAST(GETDATE() AS SMALLDATETIME) 
                                            END as Timestamp, 
                                        f.CategoryID 
                                        FROM Forum{0} f
                                        WHERE f.Post = 'yes'
                                        and ID = @ForumID", suffix);
        }

        /// <summary>
        /// Only the first row is mapped. The model is created before the loop and is discarded when
        /// no row comes back.
        /// </summary>
        public Forum Result()
        {
            Forum model = new Forum();

            foreach (int i in results())
            {
                Database.Extensions.Mapper.ForumMapper.From(model, this);
                return model;
            }
            return null;
        }
    }
}
