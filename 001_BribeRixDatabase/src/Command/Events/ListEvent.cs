/*
 * Lists the posted events of one application from its Events table and streams each row into a new
 * Event model, with Timestamp derived only from DateEntered.
 */
using BribeRix.Database.Command.AppSettings;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Events
{
    public class ListEvent : BaseCommand
    {
        protected int AppID;

        public ListEvent(IRepository Repository, int AppID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            // Here the unsuffixed table belongs to AppID 9, not 29 as for CompanyStore: AppID 9
            // reads Events, and AppID 12 reads Events12.
            if (this.AppID != 9)
                suffix = this.AppID.ToString();

            // Only Post = 'yes' filters the rows. For Timestamp, a NULL DateEntered or one earlier
            // than the bound gives the bound, and one later than now gives GETDATE(). Otherwise
            // Timestamp is DateEntered rounded to SMALLDATETIME.
            return string.Format(@"SELECT id, UserID, Title, OneLineDesc, Description, DocDesc, FileName, 
                                        CASE 
                                            WHEN DateEntered IS NULL THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) 
                                            WHEN DateEntered BETWEEN '" + Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(DateEntered AS SMALLDATETIME) 
                                            WHEN DateEntered < '" + Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) 
                                            WHEN DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) ELSE CAST(GETDATE() AS SMALLDATETIME) 
                                        END as Timestamp,
                                    CategoryID, SubCategoryID
                                    FROM Events{0} WHERE Post = 'yes'", suffix);
        }

        /// <summary>
        /// Lazily yields one fresh Event per row once enumeration begins.
        /// </summary>
        public IEnumerable<Event> Result()
        {
            foreach (int i in this.results())
            {
                var model = new Event();
                EventMapper.From(model, this);

                yield return model;
            }

            yield break;
        }
    }
}
