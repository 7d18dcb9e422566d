/*
 * Reads one posted item from an app's data table and returns its columns as a dictionary of
 * strings. getQuery builds the table name from AppID and passes only ItemID as a parameter,
 * because table names cannot be SQL parameters.
 */
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Apps
{
    public class AppBuilderFields : BaseCommand
    {
        protected int AppID;
        protected int ItemID;

        public AppBuilderFields(IRepository Repository, int AppID, int ItemID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.ItemID = ItemID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { 
                new SqlParameter("@ItemID", this.ItemID),
                };
        }

        public override string getQuery()
        {
            // AppID 31 uses the default table (AppbuilderData); other apps use a table suffixed with their AppID
            string suffix = string.Empty;
            if (AppID != 31)
                suffix = AppID.ToString();
            // Only rows with Post = 'yes' are returned, so an unposted item looks the same as a
            // missing one.
            return string.Format(
                "SELECT * FROM AppbuilderData{0} WHERE Post = 'yes' AND ID = @ItemID",
                suffix
            );
        }

        public Dictionary<string, string> Result()
        {
            var fields = new Dictionary<string, string>();
            // The first row found is mapped and returned. With no row, the result is null.
            if (results() != null)
            {
                foreach (int i in results())
                {
                    AppBuilderFieldsMapper.From(fields, this);
                    return fields;
                }
            }
            return null;
        }

        /// <summary>
        /// Exposes the column set of the loaded table, so a caller can see which fields the app's
        /// table has.
        /// </summary>
        public System.Data.DataColumnCollection getColumns()
        {
            return data.Columns;
        }
    }
}
