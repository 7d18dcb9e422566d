/*
 * Lists every post of one blog from the tables chosen by the app id, mapping each row into a
 * BlogPost. Unlike the other blog list, this query has no Display or Pending filter, so posts of
 * hidden blogs and pending posts are returned too.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using static BribeRix.Database.Command.AppSettings.Constants;

namespace BribeRix.Database.Command.Blogs
{
    public class ListBlogPostByBlog : BaseCommand
    {
        protected int AppID;
        protected int BlogID;
        public ListBlogPostByBlog(IRepository Repository, int AppID, int BlogID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.BlogID = BlogID;
        }

        public override SqlParameter[] getParameters()
        {
            return new[]
            {
                new SqlParameter("@BlogID", this.BlogID),
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;
            // 30 reads Blogs and BlogPosts, and other ids are appended. For example, 9 reads
            // Blogs9 and BlogPosts9.
            if (AppID != 30) suffix = AppID.ToString();

            // Dates inside the range are kept, earlier ones become the bound, later ones become
            // now, and null ones fall to the ELSE branch as now. MenuID = {1} ties documents to
            // this AppID.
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
                WHERE b.BlogID = @BlogID", suffix, AppID);
        }

        /// <summary>
        /// As an iterator this runs only when enumerated, and each row gets a new BlogPost filled
        /// by the mapper.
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
