/*
 * Lists the pages available to site search: Page rows joined to Asset rows that have AssetTypeID 3
 * and SiteSearch = 1, mapped lazily into Page models. It shares the column list and the
 * ModifiedDate-then-CreatedDate timestamp rule with the single-page lookup, and takes no
 * parameters.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Pages
{
    public class ListPage : BaseCommand
    {

        public ListPage(IRepository Repository)
        {
            this.Repository = Repository;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[0];
        }

        public override string getQuery()
        {
            // The AssetTypeID test sits in the join condition; with an INNER JOIN this excludes
            // the same rows as a WHERE test would. A page whose asset has a different type, or
            // SiteSearch other than 1, is left out. Example: a ModifiedDate after GETDATE() comes
            // back as the current time, while NULL for both ModifiedDate and CreatedDate comes
            // back as the lower bound.
            return
            ($@"SELECT		
                        p.PageID as Id,
                        p.ParentID,
                        p.PageContent,
                        a.parentSiteID,
	                    a.Title,
	                    a.Description,
                        a.CreatedByID AS UserID,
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
                    FROM Page p
                    INNER JOIN Asset a on a.AssetID = p.pageID AND a.AssetTypeID = 3
                    WHERE a.SiteSearch = 1");
        }

        public IEnumerable<Page> Result()
        {
            // Execution is deferred: the query runs only when enumeration starts, and again on
            // each new enumeration. A fresh model per row keeps yielded items separate.
            foreach (var r in results())
            {
                Page model = new Page();
                PageMapper.From(model, this);
                yield return model;
            }
        }
    }
}
