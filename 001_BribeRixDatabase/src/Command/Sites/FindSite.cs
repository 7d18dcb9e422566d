/*
 * Loads one site by id by joining Asset to Site on AssetID = SiteID. It returns the asset's title
 * and description, the site's homeFlag as homeSite, and a clamped Timestamp. getParameters binds
 * @SiteID, and Result maps the first row through SiteMapper or returns null.
 */
using System.Data.SqlClient;
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Sites
{
    public class FindSite : BaseCommand
    {
        protected int SiteID;

        public FindSite(IRepository Repository, int SiteID)
        {
            this.Repository = Repository;
            this.SiteID = SiteID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] {
                new SqlParameter("@SiteID", SiteID)
            };
        }

        public override string getQuery()
        {
            // The Timestamp CASE tries ModifiedDate first and reaches the CreatedDate branches
            // only when ModifiedDate is NULL, since NULL satisfies none of the three ModifiedDate
            // comparisons. Example: a ModifiedDate before the lower bound yields the lower bound
            // even if CreatedDate is later. Unlike the list query there is no SiteSearch filter,
            // so sites hidden from search are still found by id.
            return
            ($@"SELECT 
			            a.AssetID AS Id,
			            s.homeFlag AS homeSite,
			            a.Title,
			            a.Description,
                        CASE
	                        WHEN a.ModifiedDate BETWEEN '{Constants.LowerBoundAcceptableDate}' and GETDATE() THEN CAST(a.ModifiedDate AS SMALLDATETIME)
	                        WHEN a.ModifiedDate < '{Constants.LowerBoundAcceptableDate}' THEN CAST('{Constants.LowerBoundAcceptableDate}' AS SMALLDATETIME)
	                        WHEN a.ModifiedDate > GETDATE() THEN CAST(GETDATE()     AS SMALLDATETIME)
	                        WHEN a.CreatedDate IS NULL THEN CAST('{Constants.LowerBoundAcceptableDate}' AS SMALLDATETIME)
	                        WHEN a.CreatedDate BETWEEN '{Constants.LowerBoundAcceptableDate}' and GETDATE() THEN CAST(a.CreatedDate AS SMALLDATETIME)
	                        WHEN a.CreatedDate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                        WHEN a.CreatedDate < '{Constants.LowerBoundAcceptableDate}' THEN CAST('{Constants.LowerBoundAcceptableDate}' AS SMALLDATETIME)
	                        ELSE CAST(GETDATE() AS SMALLDATETIME)
                        END as Timestamp
		            FROM
			            Asset a
		            INNER JOIN 
    			        Site s ON s.SiteID = a.AssetID                     
                    WHERE 
                        s.SiteID = @SiteID;");
        }

        public Site Result()
        {
            Site model = new Site();
            // Only the first row is mapped; an unknown id gives null.
            foreach (var r in results())
            {
                SiteMapper.From(model, this);
                return model;
            }

            return null;
        }
    }
}
