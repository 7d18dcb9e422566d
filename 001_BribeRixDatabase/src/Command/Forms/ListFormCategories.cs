/*
 * Returns the category path of one form as Category models, from the top-level category down to
 * the form's own category. The query walks FormCategories upward from the form's CategoryID
 * through ParentID links, numbering each step, then sorts the steps in reverse.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace BribeRix.Database.Command.Forms
{
    public class ListFormCategories : BaseCommand
    {
        protected int FormID;

        public ListFormCategories(IRepository Repository, int formID)
        {
            this.Repository = Repository;
            this.FormID = formID;
        }

        public override SqlParameter[] getParameters()
        {
            return new[]
            {
                new SqlParameter("@FormID", FormID)
            };
        }

        public override string getQuery()
        {
            // Example: a form sits in category C, whose parent is B, whose parent is A. C gets
            // Level 0, B gets 1 and A gets 2, so ORDER BY Level DESC returns A, B, C. The walk
            // ends when a ParentID matches no CategoryID, and an unknown FormID gives no rows. A
            // cycle of ParentID links would recurse until SQL Server's default limit of 100 levels
            // ends the statement with an error.
            return @"WITH ParentFolders
			        AS
			        (
			           SELECT		fc.CategoryID, fc.Category, fc.ParentID, 0 [Level]
			           FROM 		FormCategories fc
			   					        INNER JOIN Form f ON fc.CategoryID = f.CategoryID
			           WHERE 		f.FormID = @FormID
			           UNION ALL
			           SELECT 		fc.CategoryID, fc.Category, fc.ParentID, Level + 1
			           FROM 		ParentFolders p
			   					        INNER JOIN FormCategories fc ON p.ParentID = fc.CategoryID
			        )
			        SELECT 		CategoryID AS Id, Category AS Name
			        FROM 		ParentFolders
			        ORDER BY	[Level] DESC";
        }

        /// <summary>
        /// Lazy iterator that yields a new Category for each row, in the query's root-first order.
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
