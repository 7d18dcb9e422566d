/*
 * Lists the archived items of one app builder app, meaning those whose ArchiveDate is set and
 * already past, and maps each into an AppBuilder. The table is chosen from AppID the same way as
 * in the other app commands, so getParameters has nothing to bind.
 */
using BribeRix.Models;
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.Apps
{
    public class ListArchivedAppBuilder : BaseCommand
    {
        protected int AppID;

        public ListArchivedAppBuilder(IRepository Repository, int AppID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;
            if (AppID != 31)
                suffix = AppID.ToString();
            // The LEFT JOIN keeps items with no uploaded file, whose FileName and FileType are
            // then NULL. OneLineDesc is returned as description. The Timestamp CASE clamps
            // DateModified into the range from LowerBoundAcceptableDate to now, and falls back to
            // DateEntered only when DateModified is NULL. A NULL DateEntered then also becomes the
            // bound.
            return string.Format(
            "SELECT ab.Id, ab.Title, ab.OneLineDesc as description, ab.CategoryID, ab.FileUploadID, ab.UserID, afu.FileName, afu.FileType, " +
            " CASE WHEN ab.DateModified BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + "' and GETDATE() THEN CAST(ab.DateModified AS SMALLDATETIME) "
            + " WHEN ab.DateModified < '" + AppSettings.Constants.LowerBoundAcceptableDate + "' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + "' AS SMALLDATETIME) "
            + " WHEN ab.DateModified > GETDATE() THEN CAST(GETDATE()     AS SMALLDATETIME) "
            + " WHEN ab.DateEntered IS NULL THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + "' AS SMALLDATETIME) "
            + " WHEN ab.DateEntered BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + "' and GETDATE() THEN CAST(ab.DateEntered AS SMALLDATETIME) "
            + " WHEN ab.DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) "
            + " WHEN ab.DateEntered < '" + AppSettings.Constants.LowerBoundAcceptableDate + "' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + "' AS SMALLDATETIME) "
            + " ELSE CAST(GETDATE() AS SMALLDATETIME) "
            + " END as Timestamp " 
            + " FROM AppbuilderData{0} ab LEFT JOIN AppBuilderFileUpload afu ON afu.FileUploadID = ab.FileUploadID WHERE ab.ArchiveDate IS NOT NULL AND ab.ArchiveDate < GETDATE()", 
            suffix);
        }

        public IEnumerable<AppBuilder> Result()
        {
            foreach (int i in base.results())
            {
                // A new model is created for each row, produced lazily as the caller enumerates.
                var model = new AppBuilder();
                AppBuilderMapper.From(model, this);
                yield return model;
            }
        }
    }
}
