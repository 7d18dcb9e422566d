/*
 * Fetches one event category's ID and name from the category table that AppID selects. It maps the
 * first row into a Category, or returns null when nothing matches. AppID 9 reads EventsCategories;
 * other values are appended, so AppID 4 reads EventsCategories4.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Events
{
    public class FindEventCategory : BaseCommand
    {
        protected int AppID;
        protected int CategoryID;

        public FindEventCategory(IRepository Repository, int AppID, int CategoryID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.CategoryID = CategoryID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                 new SqlParameter("@CategoryID", CategoryID),
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            if (AppID != 9)
            {
                suffix = AppID.ToString();
            }

            return string.Format("SELECT CategoryID As Id, Category AS Name FROM EventsCategories{0} WHERE CategoryID = @CategoryID", suffix);
        }

        /// <summary>
        /// Only the first row is mapped, and no row gives null. The query aliases its columns to Id
        /// and Name, the same shape every category lookup here returns, since they all share
        /// CategoryMapper.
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
