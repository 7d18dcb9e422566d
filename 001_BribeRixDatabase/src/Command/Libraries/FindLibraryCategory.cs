/*
 * Looks up one library category's id and name in a per-instance LibraryCategories table, and
 * returns null if no row has the given CategoryID. getQuery builds the table name from AppID,
 * getParameters binds @CategoryID, and Result maps the first row through CategoryMapper.
 */
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using System.Data.SqlClient;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Libraries
{
    public class FindLibraryCategory : BaseCommand
    {
        protected int AppID;
        protected int CategoryID;

        public FindLibraryCategory(IRepository Repository, int AppID, int CategoryID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.CategoryID = CategoryID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] {
                new SqlParameter("@CategoryID", CategoryID)
            };
        }
        public override string getQuery()
        {
            string suffix = string.Empty;
            // The unsuffixed LibraryCategories table belongs to instance 12, as for library items.
            if (AppID != 12)
                suffix = AppID.ToString();

            // The columns are renamed to Id and Name. Any AppID other than 12, such as 5, turns
            // the table into LibraryCategories5.
            return string.Format("SELECT CategoryID As Id, Category AS Name FROM LibraryCategories{0} WHERE CategoryID = @CategoryID", suffix);
        }
        public Category Result()
        {
            Category model = new Category();
            // Returns after the first row, so duplicates of a CategoryID are ignored; an empty
            // result gives null.
            foreach (var r in results())
            {
                CategoryMapper.From(model, this);
                return model;
            }

            return null;
        }
    }
}
