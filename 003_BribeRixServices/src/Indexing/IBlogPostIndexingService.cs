/*
 * Declares single and bulk indexing and deletion of blog posts. Single calls return per-document
 * responses.
 */
using BribeRix.Models;
using Newtonsoft.Json;
using Nest;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    public interface IBlogPostIndexingService
    {
        Task<Nest.IndexResponse> IndexBlogPost(BlogPost blogPost);

        Task<DeleteResponse> DeleteBlogPost(BlogPost blogPost);
        /// <summary>
        /// Bulk index and bulk delete each take an enumerable of posts and return one BulkResponse
        /// for the batch.
        /// </summary>
        Task<BulkResponse> BulkIndexBlogPosts(IEnumerable<BlogPost> posts);
        Task<Nest.BulkResponse> BulkDeleteBlogPosts(IEnumerable<BlogPost> posts);
    }
}
