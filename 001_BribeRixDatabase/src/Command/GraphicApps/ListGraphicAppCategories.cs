/*
 * Returns the category chain of one graphic app item as Category models, root first. The recursive
 * query starts from the item's own category and climbs ParentID links. The AppID suffix is applied
 * to both the item table and the category table.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace BribeRix.Database.Command.GraphicApps
{
    public class ListGraphicAppCategories : BaseCommand
    {
        protected int AppID;
        protected int ItemID;

        public ListGraphicAppCategories(IRepository Repository, int AppID, int itemID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.ItemID = itemID;
        }

        public override SqlParameter[] getParameters()
        {
            return new[]
            {
                new SqlParameter("@ItemID", ItemID)
            };
        }

        public override string getQuery()
        {
            // AppID 23 gives GraphicAppCategories and GraphicApp, while AppID 5 gives
            // GraphicAppCategories5 and GraphicApp5. All three {0} placeholders take the same
            // suffix, so the item and its categories always come from matching tables.
            string suffix = string.Empty;

            if (AppID != 23)
            {
                suffix = AppID.ToString();
            }

            // Level 0 is the item's own category and each parent adds one. With the item's
            // category X under parent Y, the rows are X at 0 and Y at 1, returned as Y then X. The
            // anchor does not check Post, and an unknown ItemID yields an empty list.
            return string.Format(@"WITH ParentFolders AS
							                (
							                    SELECT c.CategoryID, c.Category, c.ParentID, 0 AS [Level]
							                    FROM GraphicAppCategories{0} c 
                                                    INNER JOIN GraphicApp{0} d ON c.CategoryID = d.CategoryID
							                    WHERE d.ID = @ItemID
							                    UNION ALL
							                    SELECT c.CategoryID, c.Category, c.ParentID, Level + 1 AS [Level]
							                    FROM GraphicAppCategories{0} c
							                        INNER JOIN ParentFolders p ON c.CategoryID = p.ParentID
							                )
							                SELECT 
                                                CategoryID AS Id, 
                                                Category AS Name
							                FROM ParentFolders
							                ORDER BY [Level] DESC", suffix);
        }

        /// <summary>
        /// Yields a new Category for each row, in root-to-leaf order.
        /// </summary>
        public IEnumerable<Category> Result()
        {
            foreach (int i in results())
            {
                Category model = new Category();
                Database.Extensions.Mapper.CategoryMapper.From(model, this);
                yield return model;
            }
        }
    }
}
