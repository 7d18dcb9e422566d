/*
 * Reads one marketplace category's id and name from MarketplaceCategories by CategoryID, and
 * returns null when nothing matches.
 */
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using System.Data.SqlClient;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Marketplaces
{
    public class FindMarketplaceCategory : BaseCommand
    {
        protected int CategoryID;

        public FindMarketplaceCategory(IRepository Repository, int CategoryID)
        {
            this.Repository = Repository;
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
            // There is no instance suffix here, so the same table serves every caller. The $
            // prefix interpolates nothing in this string.
            return $"SELECT CategoryID As Id, Category AS Name FROM MarketplaceCategories WHERE CategoryID = @CategoryID";
        }
        public Category Result()
        {
            Category model = new Category();
            // Returns on the first row; an empty result set falls through to null.
            foreach (var r in results())
            {
                CategoryMapper.From(model, this);
                return model;
            }

            return null;
        }
    }
}
