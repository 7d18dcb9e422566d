/*
 * Lists the posts that are not pending in displayed blogs, from the tables chosen by the app id,
 * each with its blog fields, clamped dates and any document file name. Result turns every row into
 * a new BlogPost.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using static BribeRix.Database.Command.AppSettings.Constants;

namespace BribeRix.Database.Command.Blogs
{
    public class ListBlogPost : BaseCommand
    {
        protected int AppID;
        public ListBlogPost(IRepository Repository, int AppID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
        }

        /// <summary>
        /// The array is empty because the query has no placeholders.
        /// </summary>
        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;
            // 30 keeps the unsuffixed table names, and other ids are appended. For example, 7
            // reads Blogs7 and BlogPosts7.
            if (AppID != 30) suffix = AppID.ToString();

            // Because the documents join is a LEFT JOIN, a post with no document still appears
            // with a null FileName, and a post with two matching document rows appears twice. Null
            // dates take the ELSE branch and become the current time.
            return string.Format(@"SELECT b.blogID, b.title as blogTitle, b.description, b.display, bp.PostID as ID, bp.UserID, bp.PostTitle as Title, 
                CASE
	                WHEN bp.Created BETWEEN '" + LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(bp.Created AS SMALLDATETIME)
	                WHEN bp.Created < '" + LowerBoundAcceptableDate + @"' THEN CAST('" + LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                WHEN bp.Created > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                ELSE CAST(GETDATE() AS SMALLDATETIME)
                END as Timestamp, 
                bp.PostBody, 
                CASE
	                WHEN bp.Published BETWEEN '" + LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(bp.Published AS SMALLDATETIME)
	                WHEN bp.Published < '" + LowerBoundAcceptableDate + @"' THEN CAST('" + LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                WHEN bp.Published > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                ELSE CAST(GETDATE() AS SMALLDATETIME)
                END as Published, 
                bp.Pending, bpd.FileName
                FROM Blogs{0} b
                INNER JOIN BlogPosts{0} bp on b.BlogID = bp.BlogID
                LEFT JOIN BlogPostDocuments bpd ON bpd.MenuID = {1} AND bpd.BlogID = b.BlogID AND bpd.PostID = bp.PostID
                WHERE b.Display = 1 AND bp.Pending = 0", suffix, AppID);
        }

        /// <summary>
        /// As an iterator this reads nothing until enumerated, and each row becomes its own
        /// BlogPost.
        /// </summary>
        public IEnumerable<BlogPost> Result()
        {
            foreach (var i in this.results())
            {
                var model = new BlogPost();

                Database.Extensions.Mapper.BlogPostMapper.From(model, this);

                yield return model;
            }
        }
    }
}
