/*
 * Loads one page by id, joining Page to the Asset row whose AssetID equals PageID to pick up the
 * title, description, parent site and creator. getParameters binds @PageID, and Result maps the
 * first row through PageMapper or returns null. The Timestamp prefers the asset's modification
 * date and falls back to its creation date.
 */
using System.Data.SqlClient;
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Pages
{
    public class FindPage : BaseCommand
    {
        protected int PageID;

        public FindPage(IRepository Repository, int PageID)
        {
            this.Repository = Repository;
            this.PageID = PageID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] {
                new SqlParameter("@PageID", PageID)
            };
        }
        public override string getQuery()
        {
            // The CASE runs in order: an in-range ModifiedDate is kept, an earlier one is raised
            // to the lower bound, and a later one is lowered to now. A NULL ModifiedDate fails all
            // three comparisons, so CreatedDate is tried under the same rules, and a NULL
            // CreatedDate gives the lower bound. Example: ModifiedDate NULL with CreatedDate last
            // month yields CreatedDate rounded to the minute. This join has no AssetTypeID or
            // SiteSearch filter, and a page without an Asset row is not found.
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
                    INNER JOIN Asset a on a.AssetID = p.pageID
                    WHERE PageID = @PageID");
        }
        public Page Result()
        {
            Page model = new Page();
            // Maps the first row only; null is returned when the id matches nothing.
            foreach (var r in results())
            {
                PageMapper.From(model, this);
                return model;
            }

            return null;
        }
    }
}
