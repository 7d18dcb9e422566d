/*
 * Fetches one job category from JobPostingCategories by @CategoryID, aliasing its columns to Id
 * and Name. It maps the first row into a Category through CategoryMapper and returns null when no
 * row matches. Only one table is involved, so no AppID is taken.
 */
using BribeRix.Database;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Jobs
{
    public class FindJobCategory : BaseCommand
    {
        protected int CategoryID;

        public FindJobCategory(IRepository Repository, int CategoryID)
        {
            this.Repository = Repository;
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
            return "SELECT CategoryID As Id, Category AS Name FROM JobPostingCategories WHERE CategoryID = @CategoryID";
        }

        public Models.Category Result()
        {
            Models.Category model = new Models.Category();

            foreach (int i in results())
            {
                Database.Extensions.Mapper.CategoryMapper.From(model, this);
                return model;
            }
            return null;
        }
    }
}
