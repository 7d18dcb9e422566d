/*
 * Lists every posted app builder record from the table chosen by the app id, with its upload file
 * name and type and a clamped Timestamp. The base command runs the query, and Result yields one
 * new AppBuilder per row.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using static BribeRix.Database.Command.AppSettings.Constants;

namespace BribeRix.Database.Command.Apps
{
    public class ListAppBuilder : BaseCommand
    {
        protected int AppID;
        public ListAppBuilder(IRepository Repository, int AppID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
        }

        /// <summary>
        /// The array is empty because the query has no placeholders; the table suffix is written
        /// into the SQL text.
        /// </summary>
        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;
            // 31 keeps the unsuffixed AppbuilderData table, and any other id is appended. For
            // example, 12 reads AppbuilderData12.
            if (AppID != 31) suffix = AppID.ToString();

            // The LEFT JOIN keeps records with no upload, whose FileName and FileType come back
            // null. When both DateModified and DateEntered are null, the fourth branch gives the
            // lower bound.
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
                WHERE ab.Post = 'yes'", suffix);
        }

        /// <summary>
        /// As an iterator this reads nothing until the caller enumerates it, and each row gets a
        /// fresh AppBuilder filled by the mapper from this command.
        /// </summary>
        public IEnumerable<AppBuilder> Result()
        {
            foreach (var i in this.results())
            {
                var model = new AppBuilder();

                Database.Extensions.Mapper.AppBuilderMapper.From(model, this);

                yield return model;
            }
        }
    }
}
