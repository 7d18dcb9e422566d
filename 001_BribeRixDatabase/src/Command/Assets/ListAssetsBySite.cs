/*
 * Lists the searchable assets of asset type 2 that belong to one parent site, each with any
 * Application row, a Model label and clamped created and modified dates. The site id is the only
 * input; getQuery holds the filter, and Result maps each row into a new Asset.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using static BribeRix.Database.Command.AppSettings.Constants;

namespace BribeRix.Database.Command.Assets
{
    public class ListAssetsBySite : BaseCommand
    {
        protected int SiteID;
        public ListAssetsBySite(IRepository Repository, int SiteID)
        {
            this.Repository = Repository;
            this.SiteID = SiteID;
        }

        public override SqlParameter[] getParameters()
        {
            return new[]
            {
                    new SqlParameter("@SiteID", this.SiteID),
            };
        }

        /// <summary>
        /// Assets with no Application row still appear because of the LEFT JOIN. They get AppTypeId
        /// 0, a Model equal to the asset type title, and pass the Template test on a null value. An
        /// AppTypeID that the CASE does not list gives a null Model.
        /// </summary>
        public override string getQuery()
        {
            // Type 31 becomes Document when BaseAssetID is 2000001, and AppBuilder otherwise, null
            // included. Dates that are null or earlier than the bound become the bound, and future
            // dates become now. The site filter is combined with the same SiteSearch, excluded-id
            // and Template conditions, and AppTypeId 0 sorts first.
            return $@"SELECT
	                    a.AssetID AS Id,
	                    at.Title AS Type,
	                    a.Title,
	                    ISNULL(app.AppTypeID,0) AS AppTypeId,
	                    CASE
		                    WHEN app.AppTypeID IS NULL THEN at.Title
		                    WHEN app.AppTypeID = 4 THEN 'Employee'
		                    WHEN app.AppTypeID = 7 THEN 'Form'
		                    WHEN app.AppTypeID = 8 THEN 'Job'
		                    WHEN app.AppTypeID = 9 THEN 'Event'
		                    WHEN app.AppTypeID = 10 THEN 'TrainingCalendar'
		                    WHEN app.AppTypeID = 12 THEN 'Library'
		                    WHEN app.AppTypeID = 16 THEN 'Forum'
		                    WHEN app.AppTypeID = 17 THEN 'Marketplace'
		                    WHEN app.AppTypeID = 23 THEN 'GraphicApp'
		                    WHEN app.AppTypeID = 27 THEN 'SupportDesk'
		                    WHEN app.AppTypeID = 29 THEN 'CompanyStore'
		                    WHEN app.AppTypeID = 30 THEN 'BlogPost'
		                    WHEN app.AppTypeID = 31 AND ISNULL(a.BaseAssetID,0) != 2000001 THEN 'AppBuilder'
		                    WHEN app.AppTypeID = 31 AND a.BaseAssetID = 2000001 THEN 'Document'
	                    END AS Model,
	                    app.AppFolder,
	                    app.FilesFolder,
                        a.ParentSiteID,
                        a.Description,
                        CASE
	                        WHEN a.CreatedDate IS NULL THEN CAST('{LowerBoundAcceptableDate}' AS SMALLDATETIME)
	                        WHEN a.CreatedDate BETWEEN '{LowerBoundAcceptableDate}' and GETDATE() THEN CAST(a.CreatedDate AS SMALLDATETIME)
	                        WHEN a.CreatedDate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                        WHEN a.CreatedDate < '{LowerBoundAcceptableDate}' THEN CAST('{LowerBoundAcceptableDate}' AS SMALLDATETIME)
                            ELSE CAST(GETDATE() AS SMALLDATETIME)
                        END AS CreatedDate,
                        CASE
                            WHEN a.ModifiedDate IS NULL THEN CAST('{LowerBoundAcceptableDate}' AS SMALLDATETIME)
	                        WHEN a.ModifiedDate BETWEEN '{LowerBoundAcceptableDate}' and GETDATE() THEN CAST(a.ModifiedDate AS SMALLDATETIME)
	                        WHEN a.ModifiedDate < '{LowerBoundAcceptableDate}' THEN CAST('{LowerBoundAcceptableDate}' AS SMALLDATETIME)
	                        WHEN a.ModifiedDate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                        ELSE CAST(GETDATE() AS SMALLDATETIME)
                        END AS ModifiedDate,
                        a.CreatedByID
                    FROM
	                    Asset a
                    INNER JOIN AssetType at ON at.AssetTypeId = a.AssetTypeID AND at.AssetTypeID = 2
                    LEFT JOIN Application app ON app.AppID = a.AssetID
                    WHERE a.ParentSiteID = @SiteID
                    AND a.SiteSearch = 1
                    AND a.AssetID NOT IN (18,28)
                    AND (app.Template IS NULL OR app.Template = 0)
                    ORDER BY AppTypeId ASC, at.Title DESC";
        }

        /// <summary>
        /// As an iterator this does nothing until enumerated, and each row becomes its own Asset
        /// through the mapper.
        /// </summary>
        public IEnumerable<Asset> Result()
        {
            foreach (var i in this.results())
            {
                var model = new Asset();

                Database.Extensions.Mapper.AssetMapper.From(model, this);

                yield return model;
            }
        }
    }
}
