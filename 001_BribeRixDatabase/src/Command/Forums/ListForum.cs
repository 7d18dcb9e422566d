/*
 * Lists every posted thread in the Forum table that AppID selects, yielding one Forum model per
 * row built by ForumMapper. The SQL matches the single-thread lookup minus the ID filter, so both
 * give the same columns and the same Timestamp rule. No parameters are needed, so getParameters
 * returns an empty array, and the table suffix is the only input that shapes the query.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace BribeRix.Database.Command.Forums
{
    public class ListForum : BaseCommand
    {
        protected int AppID;

        public ListForum(IRepository Repository, int AppID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            // AppID 16 keeps the table name Forum; any other value is appended, so AppID 7 reads
            // Forum7.
            if (AppID != 16)
            {
                suffix = AppID.ToString();
            }

            // Timestamp takes DateRevised when it is set and clamps it between
            // LowerBoundAcceptableDate and GETDATE(). Only a NULL DateRevised reaches the
            // DateEntered branches, and a NULL DateEntered then gives the lower bound. Every
            // result is cast to SMALLDATETIME, which rounds to the minute.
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
                                        WHERE f.Post = 'yes'", suffix);
        }

        /// <summary>
        /// Deferred: the query runs only when the caller enumerates. Each row gets a new Forum, so
        /// earlier items keep their values.
        /// </summary>
        public IEnumerable<Forum> Result()
        {
            foreach (int i in results())
            {
                Forum model = new Forum();
                Database.Extensions.Mapper.ForumMapper.From(model, this);
                yield return model;
            }
        }
    }
}
