/*
 * Loads one posted graphic app item by ID from the GraphicApp table that AppID selects. It maps
 * the first row into a GraphicApp model through GraphicAppMapper, or returns null. OneLineDesc is
 * returned as Description. Timestamp comes from DateEntered alone, clamped between
 * LowerBoundAcceptableDate and the current time.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.GraphicApps
{
    public class FindGraphicApp : BaseCommand
    {
        protected int AppID;
        protected int ItemID;

        public FindGraphicApp(IRepository Repository, int AppID, int ItemID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.ItemID = ItemID;
        }

        public override SqlParameter[] getParameters()
        {
            return new[]
            {
                new SqlParameter("@ItemID", ItemID)
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            // AppID 23 reads the bare GraphicApp table; any other value is appended, so AppID 2
            // reads GraphicApp2.
            if (AppID != 23)
            {
                suffix = AppID.ToString();
            }

            // Timestamp trace: a NULL date, or one before the lower bound, becomes the lower
            // bound; a future date becomes GETDATE(); a date in range is kept. Every result is
            // cast to SMALLDATETIME. The item needs Post = 'yes' as well as the matching ID, so an
            // unposted item yields no row and Result returns null.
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
                                        WHERE g.Post = 'yes'
                                        and g.ID = @ItemID", suffix);
        }

        /// <summary>
        /// Only the first row is mapped into the model.
        /// </summary>
        public GraphicApp Result()
        {
            GraphicApp model = new GraphicApp();

            foreach (int i in results())
            {
                Database.Extensions.Mapper.GraphicAppMapper.From(model, this);
                return model;
            }
            return null;
        }
    }
}
