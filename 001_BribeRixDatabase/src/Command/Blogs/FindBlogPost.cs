/*
 * Loads one blog post by post id from the blog tables chosen by the app id, together with its
 * blog's fields and any attached document file name. The post must be in a displayed blog and not
 * be pending. Result maps the first row into a BlogPost or returns null.
 */
using System.Data.SqlClient;
using BribeRix.Models;
using static BribeRix.Database.Command.AppSettings.Constants;

namespace BribeRix.Database.Command.Blogs
{
    public class FindBlogPost : BaseCommand
    {
        protected int AppID;
        protected int PostID;
        public FindBlogPost(IRepository Repository, int AppID, int PostID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.PostID = PostID;
        }

        /// <summary>
        /// Only the post id is a parameter. The table suffix and the MenuID value are written into
        /// the SQL text from the int AppID.
        /// </summary>
        public override SqlParameter[] getParameters()
        {
            return new[]
            {
                new SqlParameter("@PostID", this.PostID),
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;
            // 30 reads the bare Blogs and BlogPosts tables, and any other id is appended. For
            // example, 52 reads Blogs52 and BlogPosts52.
            if (AppID != 30) suffix = AppID.ToString();

            // {1} places the full AppID in the documents join even when the suffix is empty, so
            // documents are matched per app. A null Created or Published fails all three tests and
            // takes the ELSE branch, which gives the current time.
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
                WHERE b.Display = 1 AND bp.Pending = 0 AND bp.PostID = @PostID", suffix, AppID);
        }

        /// <summary>
        /// Maps only the first row. The result is null when the post does not exist, its blog is
        /// not displayed, or it is pending.
        /// </summary>
        public BlogPost Result()
        {
            var result = new BlogPost();
            foreach (var i in this.results())
            {
                Database.Extensions.Mapper.BlogPostMapper.From(result, this);
                return result;
            }

            return null;
        }
    }
}
