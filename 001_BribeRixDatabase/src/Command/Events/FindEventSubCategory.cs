/*
 * Works like the event category lookup but reads the EventsSubCategories table, keyed by
 * @SubCategoryID. SubCategoryID and SubCategory are aliased to Id and Name so the row fits a
 * Category model through CategoryMapper. AppID 9 keeps the bare table name; any other value is
 * appended.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Events
{
    public class FindEventSubCategory : BaseCommand
    {
        protected int AppID;
        protected int SubCategoryID;

        public FindEventSubCategory(IRepository Repository, int AppID, int SubCategoryID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.SubCategoryID = SubCategoryID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                 new SqlParameter("@SubCategoryID", SubCategoryID),
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            if (AppID != 9)
            {
                suffix = AppID.ToString();
            }

            return string.Format("SELECT SubCategoryID As Id, SubCategory AS Name FROM EventsSubCategories{0} WHERE SubCategoryID = @SubCategoryID", suffix);
        }

        /// <summary>
        /// Returns a Category, not a separate subcategory type. Only the first matching row is
        /// mapped, and no match gives null.
        /// </summary>
        public Category Result()
        {
            Category model = new Category();

            foreach (int i in results())
            {
                Database.Extensions.Mapper.CategoryMapper.From(model, this);
                return model;
            }
            return null;
        }
    }
}
