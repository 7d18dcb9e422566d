/*
 * Fetches one posted marketplace item by id from the single Marketplace table. It takes no
 * instance id, so no table suffix is built, unlike the library and training commands. The query
 * binds @ItemID, renames ItemDesc to Description and clamps DateEntered into a Timestamp. Result
 * maps the first row or returns null.
 */
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using System.Data.SqlClient;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Marketplaces
{
    public class FindMarketplace : BaseCommand
    {
        protected int ItemID;
        
        public FindMarketplace(IRepository Repository, int ItemID)
        {
            this.Repository = Repository;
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
            // Only Constants.LowerBoundAcceptableDate is interpolated into the text; the item id
            // stays a bound parameter. Clamp example: a DateEntered later than GETDATE() comes
            // back as the current time, and a NULL one comes back as the lower bound. Post and ID
            // are unqualified but resolve to the only table, Marketplace.
            return
            ($@"SELECT
			            m.ID as Id,
			            m.CategoryID,
                        m.UserID,
			            m.Title,
			            m.oneLineDesc,
			            m.ItemDesc AS Description,
                        CASE WHEN m.DateEntered IS NULL THEN CAST('{Constants.LowerBoundAcceptableDate}' AS SMALLDATETIME)
                                WHEN m.DateEntered BETWEEN '{Constants.LowerBoundAcceptableDate}' and GETDATE() THEN CAST(m.DateEntered AS SMALLDATETIME)
                                WHEN m.DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
                                WHEN m.DateEntered < '{Constants.LowerBoundAcceptableDate}' THEN CAST('{Constants.LowerBoundAcceptableDate}' AS SMALLDATETIME)
                                ELSE CAST(GETDATE() AS SMALLDATETIME)
                                END as Timestamp,
			            m.Comments
                    FROM
			            Marketplace m
		            WHERE
			            Post = 'yes'
                        AND ID = @ItemID");
        }
        public Marketplace Result()
        {
            Marketplace model = new Marketplace();
            // Maps the first row only; no row, including the case of an unposted item, gives null.
            foreach (var r in results())
            {
                MarketplaceMapper.From(model, this);
                return model;
            }

            return null;
        }
    }
}
