/*
 * Lists every posted item in the GraphicApp table that AppID selects, yielding one GraphicApp
 * model per row. The columns and the DateEntered-only Timestamp rule match the single-item lookup,
 * so list and detail rows map alike through GraphicAppMapper. The query takes no parameters, hence
 * the empty array.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace BribeRix.Database.Command.GraphicApps
{
    public class ListGraphicApp : BaseCommand
    {
        protected int AppID;

        public ListGraphicApp(IRepository Repository, int AppID)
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

            // AppID 23 keeps GraphicApp; any other value is appended, so AppID 30 gives
            // GraphicApp30.
            if (AppID != 23)
            {
                suffix = AppID.ToString();
            }

            // A NULL DateEntered, or one before LowerBoundAcceptableDate, becomes the lower bound.
            // A future date becomes the current time, and the rest pass through as SMALLDATETIME.
            // Only rows whose Post is exactly 'yes' are listed.
            return string.Format(
                        @"SELECT 
                                        g.ID, 
                                        g.UserID, 
                                        g.CategoryID, 
                                        g.Title, 
                                        g.OneLineDesc AS Description,
                                        g.Author,
                                        g.CopyrightNotice,
                                        g.Instructions,
                                        CASE
                                            WHEN g.DateEntered IS NULL THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) 
                                            WHEN g.DateEntered BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AND GETDATE() THEN CAST(g.DateEntered AS SMALLDATETIME) 
                                            WHEN g.DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) 
                                            WHEN g.DateEntered < '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) 
                                            ELSE CAST(GETDATE() AS SMALLDATETIME) 
                                            END as Timestamp,
                                        g.Caption
                                        FROM GraphicApp{0} g
                                        WHERE g.Post = 'yes'", suffix);
        }

        /// <summary>
        /// Lazy: nothing is read until the caller enumerates, and a fresh model is made for each
        /// row.
        /// </summary>
        public IEnumerable<GraphicApp> Result()
        {
            foreach (int i in results())
            {
                GraphicApp model = new GraphicApp();
                Database.Extensions.Mapper.GraphicAppMapper.From(model, this);
                yield return model;
            }
        }
    }
}
