/*
 * Lists the sites marked for search (SiteSearch = 1), using the same join, columns and timestamp
 * rule as the single-site lookup, and yields a Site model per row. No parameters are bound.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Sites
{
    public class ListSite : BaseCommand
    {

        public ListSite(IRepository Repository)
        {
            this.Repository = Repository;
        }

        public override SqlParameter[] getParameters()
        {
            // Returns an empty array because the query has no placeholders.
            return new SqlParameter[0];
        }

        public override string getQuery()
        {
            // The SiteSearch filter is the only difference from the single-site query; sites with
            // SiteSearch 0 or NULL are excluded. Rows come in server order, as there is no ORDER
            // BY.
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
                    WHERE a.SiteSearch = 1");
        }

        public IEnumerable<Site> Result()
        {
            // Execution is deferred: results() is called when enumeration begins, and again each
            // time the sequence is enumerated afresh. Each row gets its own Site instance, so
            // collected items do not share state.
            foreach (var r in results())
            {
                Site model = new Site();
                SiteMapper.From(model, this);
                yield return model;
            }
        }
    }
}
