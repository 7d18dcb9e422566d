/*
 * Loads one application by AppID and maps the result into an Application. The query joins the
 * Application row to the Asset row with the same ID and to the application's ApplicationType. It
 * also derives a Timestamp from the asset dates, clamped into a range that SMALLDATETIME can hold.
 */
using BribeRix.Models;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.Applications
{
    public class FindApplication : BaseCommand
    {
        protected int AppID;

        public FindApplication(IRepository Repository, int AppID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { new SqlParameter("@AppID", this.AppID) };
        }

        public override string getQuery()
        {
            // REPLACE removes every ".." from the type's Link. The CASE uses the first branch that
            // matches: a ModifiedDate between LowerBoundAcceptableDate and now is kept, an earlier
            // one is raised to the bound, and a later one is lowered to GETDATE(). Only a NULL
            // ModifiedDate fails all three tests and falls through to the same checks on
            // CreatedDate, where NULL also maps to the bound. The bound is spliced into the SQL as
            // a literal, and the cast to SMALLDATETIME rounds to the minute.
            return @"SELECT 
                        ap.AppID AS Id,
                        ap.AppFolder,
                        ap.FilesFolder,
                        ap.FileLinkTarget,
                        a.Title,
                        a.ParentSiteID,
						a.BaseAssetID,
                        a.Description,
                        REPLACE(at.Link,'..','') AS Link,
                        CASE
	                        WHEN a.ModifiedDate BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(a.ModifiedDate AS SMALLDATETIME)
	                        WHEN a.ModifiedDate < '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        WHEN a.ModifiedDate > GETDATE() THEN CAST(GETDATE()     AS SMALLDATETIME)
	                        WHEN a.CreatedDate IS NULL THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        WHEN a.CreatedDate BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(a.CreatedDate AS SMALLDATETIME)
	                        WHEN a.CreatedDate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                        WHEN a.CreatedDate < '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        ELSE CAST(GETDATE() AS SMALLDATETIME)
                        END as Timestamp,
                        a.CreatedByID AS UserID
                    FROM Application ap
                    INNER JOIN Asset a ON a.AssetID = ap.AppID
                    INNER JOIN ApplicationType at ON at.AppTypeID = ap.AppTypeID
                    WHERE 
                        AppID = @AppID;";
        }

        public Application Result()
        {
            Application application = new Application();
            // Only the first row is mapped. The result is null when no application has that ID or
            // when either join finds no match.
            foreach (int i in base.results())
            {
                ApplicationMapper.From(application, this);
                return application;
            }
            return null;
        }

    }
}
