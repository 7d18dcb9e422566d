/*
 * Declares builders that turn numeric IDs, and sometimes a link string, into a link string for
 * each kind of content, such as blog posts, forums, forms and training items.
 */
using BribeRix.Models;
using BribeRix.Database;
using BribeRix.Database.Command.Applications;

namespace BribeRix.Services
{
    public interface ISearchResultLinkService
    {
        string AppBuilderLink(int appId, int id);
        string AppBuilderLinkTarget(int appId, int id);
        string ApplicationLink(string appLink, int appId);
        string BlogPostLink(int appId, int blogId, int id);
        string BlogPostLink(int appId, int id);
        string CompanyStoreLink(int appId, int categoryId, int subCategoryId, int id);
        string CompanyStoreLink(int appId, int id);
        string EmployeeLink(int employeeId);
        string EventLink(int appId, int eventId);
        /// <summary>
        /// FormLink takes an optional link argument; it and BlogPostLink, CompanyStoreLink,
        /// ForumLink and TrainingLink each come as two overloads, one taking fewer IDs.
        /// </summary>
        string FormLink(int formTypeId, int formId, string link = "");
        string FormLink(int formId);
        string ForumLink(int appId, int forumId, int categoryId);
        string ForumLink(int appId, int forumId);
        string GraphicAppLink(int appId, int categoryId, int id);
        string JobLink(int categoryId, int id);
        string LibraryLink(int appId, int categoryId, int id);
        string MarketplaceLink(int appId, int categoryId, int id);
        string PageLink(int pageId);
        string SiteLink(int siteId);
        string TicketLink(int appId, int formId);
        string TrainingLink(int appId, int categoryId, int id);
        string TrainingLink(int appId, int id);
    }
}
