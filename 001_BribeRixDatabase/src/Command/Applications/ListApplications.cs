/*
 * Lists the applications offered for site search, each mapped into an Application with the same
 * columns and clamped Timestamp as the single-application lookup. Result is an iterator, so rows
 * are read only when the caller enumerates it, and each enumeration calls results() again.
 */
using BribeRix.Models;
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.Applications
{
    public class ListApplications : BaseCommand
    {
        public ListApplications(IRepository Repository)
        {
            this.Repository = Repository;
        }

        public override SqlParameter[] getParameters()
        {
            // Takes no parameters, because every filter is fixed in the SQL text.
            return new SqlParameter[] { };
        }

        public override string getQuery()
        {
            // Keeps a row only when the asset has AssetTypeID 2 and SiteSearch set, is not asset
            // 18 or 28, and the application is neither a template nor disabled. ISNULL treats a
            // NULL Template or Disabled as 0, so those apps are still listed. There is no ORDER
            // BY, so the database decides the order of the list.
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
                    INNER JOIN Asset a ON a.AssetID = ap.AppID AND a.AssetTypeID = 2
                    INNER JOIN ApplicationType at ON at.AppTypeID = ap.AppTypeID
                    WHERE a.SiteSearch = 1
                    AND a.AssetID NOT IN (18,28)
                    AND ISNULL(ap.Template,0) = 0
                    AND ISNULL(ap.Disabled,0) = 0";
        }

        public IEnumerable<Application> Result()
        {
            foreach (int i in base.results())
            {
                // A new model is created for each row, so each yielded Application is separate
                // from the earlier ones.
                var model = new Application();
                ApplicationMapper.From(model, this);
                yield return model;
            }
        }

    }
}
