/*
 * Returns the category path of one item in an app, from the top-level category down to the item's
 * own category. A recursive CTE starts at the category of item @ItemID with Level 0 and follows
 * ParentID links, adding one to Level at each step. Sorting by Level descending puts the root
 * first: an item in C, whose parent is B under A, yields A, B, C.
 */
using BribeRix.Models;
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.Apps
{
    public class ListAppBuilderCategories : BaseCommand
    {
        protected int AppID;
        protected int ItemID;

        public ListAppBuilderCategories(IRepository Repository, int AppID, int itemID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.ItemID = itemID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { new SqlParameter("@ItemID", ItemID) };
        }

        public override string getQuery()
        {
            // As in the other app builder commands, AppID 31 reads the unsuffixed tables and every
            // other app reads tables ending in its AppID.
            string suffix = string.Empty;
            if (AppID != 31)
                suffix = AppID.ToString();

            return string.Format(
                "WITH ParentFolders AS (SELECT c.CategoryID, c.Category, c.ParentID, 0 AS [Level] FROM AppBuilderCategories{0} c " +
                "INNER JOIN AppBuilderData{0} d ON c.CategoryID = d.CategoryID " +
                "WHERE d.ID = @ItemID " +
                "UNION ALL " +
                "SELECT c.CategoryID, c.Category, c.ParentID, Level + 1 AS [Level] FROM AppBuilderCategories{0} c " +
                "INNER JOIN ParentFolders p ON c.CategoryID = p.ParentID) " +
                "SELECT CategoryID AS Id, Category AS Name FROM ParentFolders ORDER BY [Level] DESC" 
            , suffix);
        }

        public IEnumerable<Category> Result()
        {
            foreach (int i in base.results())
            {
                // Each category is mapped into its own model, produced lazily as the caller
                // enumerates.
                var model = new Category();
                CategoryMapper.From(model, this);
                yield return model;
            }
        }
    }
}
