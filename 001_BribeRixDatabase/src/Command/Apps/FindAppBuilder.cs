/*
 * Loads one posted app builder record by item id from the table chosen by the app id, with its
 * upload file name and type and a clamped Timestamp. The base command runs getQuery with
 * getParameters, and Result maps the first row it yields into an AppBuilder.
 */
using System.Data.SqlClient;
using BribeRix.Models;
using static BribeRix.Database.Command.AppSettings.Constants;

namespace BribeRix.Database.Command.Apps
{
    public class FindAppBuilder : BaseCommand
    {
        protected int AppID;
        protected int ItemID;
        public FindAppBuilder(IRepository Repository, int AppID, int ItemID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.ItemID = ItemID;
        }

        /// <summary>
        /// Only the item id is sent as a parameter, because a table name cannot be a SQL parameter;
        /// the table suffix goes into the query text instead.
        /// </summary>
        public override SqlParameter[] getParameters()
        {
            return new[]
            {
                new SqlParameter("@ItemID", this.ItemID),
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;
            // 31 reads the bare AppbuilderData table, and any other id is appended to the name.
            // For example, 45 reads AppbuilderData45.
            if (AppID != 31) suffix = AppID.ToString();

            // The CASE branches run in order, so DateEntered is reached only when DateModified is
            // null. For example, a null DateModified with a DateEntered before the bound yields
            // the bound, and one after now yields now.
            return string.Format(@"SELECT ab.Id, ab.Title, ab.OneLineDesc as description, ab.CategoryID, ab.FileUploadID, ab.UserID, afu.FileName, afu.FileType, 
                CASE
	                WHEN ab.DateModified BETWEEN '" + LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(ab.DateModified AS SMALLDATETIME)
	                WHEN ab.DateModified < '" + LowerBoundAcceptableDate + @"' THEN CAST('" + LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                WHEN ab.DateModified > GETDATE()     THEN CAST(GETDATE()     AS SMALLDATETIME)
	                WHEN ab.DateEntered IS NULL THEN CAST('" + LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                WHEN ab.DateEntered BETWEEN '" + LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(ab.DateEntered AS SMALLDATETIME)
	                WHEN ab.DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                WHEN ab.DateEntered < '" + LowerBoundAcceptableDate + @"' THEN CAST('" + LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                ELSE CAST(GETDATE() AS SMALLDATETIME)
                END as Timestamp
                FROM AppbuilderData{0} ab
                LEFT JOIN AppBuilderFileUpload afu ON afu.FileUploadID = ab.FileUploadID
                WHERE ab.Post = 'yes' AND ID = @ItemID", suffix);
        }

        /// <summary>
        /// Returns inside the loop, so at most one row is mapped; when the query finds nothing the
        /// loop never runs and the result is null.
        /// </summary>
        public AppBuilder Result()
        {
            var result = new AppBuilder();
            foreach (var i in this.results())
            {
                Database.Extensions.Mapper.AppBuilderMapper.From(result, this);
                return result;
            }

            return null;
        }
    }
}
