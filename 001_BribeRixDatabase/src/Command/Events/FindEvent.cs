/*
 * Looks up one posted event by its ID and maps it into an Event model, with the timestamp held to
 * a fixed range by the query itself. The constructor stores the repository and the keys. getQuery
 * and getParameters supply the SQL text and the @EventID value, and the two must keep the same
 * parameter name. Result drives results() and hands the command to EventMapper for the first row
 * only. AppID picks which numbered Events table is read.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Events
{
    public class FindEvent : BaseCommand
    {
        /// <summary>
        /// AppID is never sent as a SQL parameter; it only changes the table name built in
        /// getQuery.
        /// </summary>
        protected int AppID;
        protected int EventID;

        public FindEvent(IRepository Repository, int AppID, int EventID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.EventID = EventID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                 new SqlParameter("@EventID", EventID)
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            // AppID 9 keeps the bare Events table; any other value is appended, so AppID 4 reads
            // Events4.
            if (AppID != 9)
            {
                suffix = AppID.ToString();
            }

            // Timestamp trace: a NULL DateEntered, or one earlier than LowerBoundAcceptableDate,
            // becomes that lower bound. A date in the future becomes GETDATE(), and anything in
            // between passes through. Every result is cast to SMALLDATETIME, which rounds to the
            // minute. Post must be exactly 'yes'.
            return string.Format(@"SELECT 
                                        id, 
                                        UserID, 
                                        Title, 
                                        OneLineDesc, 
                                        Description, 
                                        DocDesc, 
                                        FileName, 
                                        CASE 
                                            WHEN DateEntered IS NULL THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
                                            WHEN DateEntered BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(DateEntered AS SMALLDATETIME)
                                            WHEN DateEntered < '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
                                            WHEN DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
                                            ELSE CAST(GETDATE() AS SMALLDATETIME)
                                        END as Timestamp, 
                                        CategoryID, 
                                        SubCategoryID 
                                        FROM Events{0} 
                                        WHERE Post = 'yes' 
                                        AND ID = @EventID", suffix);
        }

        /// <summary>
        /// Returns after mapping the first row, so a second row with the same ID is ignored; with
        /// no rows the loop body never runs and null comes back. EventMapper is given this command
        /// rather than a row, so the call stays inside the loop.
        /// </summary>
        public Event Result()
        {
            Event model = new Event();

            foreach (int i in results())
            {
                Database.Extensions.Mapper.EventMapper.From(model, this);
                return model;
            }
            return null;
        }
    }
}
