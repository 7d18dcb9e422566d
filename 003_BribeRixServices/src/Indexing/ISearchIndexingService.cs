using BribeRix.Models;
using Nest;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// Contract for keeping the index current by identifier; the work is driven by IDs alone.
    /// </summary>
    public interface ISearchIndexingService
    {
        /// <summary>
        /// Deletes every index, so searches find nothing until it is rebuilt, for example with
        /// BulkIndexAll.
        /// </summary>
        Task<DeleteIndexResponse> DeleteAllIndices();

        /// <summary>
        /// Rebuilds all content; one bulk response comes back for each bulk request it makes.
        /// </summary>
        Task<Nest.BulkResponse[]> BulkIndexAll();

        /// <summary>
        /// Indexes only content belonging to the given site, again with one response per bulk
        /// request.
        /// </summary>
        Task<Nest.BulkResponse[]> BulkIndexAllBySite(int SiteId);

        /// <summary>
        /// Removes that site's content from the index, returning one response per bulk request.
        /// </summary>
        Task<Nest.BulkResponse[]> BulkDeleteAllBySite(int SiteId);

        /// <summary>
        /// Bulk delete <seealso cref="AppBuilder"/> by <paramref name="AppId"/>.
        /// </summary>
        /// <param name="AppId">Filter to delete by this appliction ID</param>
        Task<BulkResponse> BulkDeleteAppBuilder(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="AppBuilder"/> by <paramref name="AppId"/>
        /// </summary>
        /// <param name="AppId">Filter to index by this application ID</param>
        Task<Nest.BulkResponse> BulkIndexAppBuilder(int AppId);

        /// <summary>
        /// The archived variants handle archived AppBuilder items of the application apart from its
        /// current ones.
        /// </summary>
        Task<BulkResponse> BulkDeleteArchivedAppBuilder(int AppId);

        Task<Nest.BulkResponse> BulkIndexArchivedAppBuilder(int AppId);

        /// <summary>
        /// Bulk delete blog by <paramref name="BlogID"/>.
        /// </summary>
        Task<BulkResponse> BulkDeleteByBlog(int AppId, int BlogID);

        /// <summary>
        /// Bulk index blog by <paramref name="BlogID"/>.
        /// </summary>
        Task<BulkResponse> BulkIndexByBlog(int AppId, int BlogID);

        /// <summary>
        /// Removes every company store document of the given application.
        /// </summary>
        Task<Nest.BulkResponse> BulkDeleteCompanyStore(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="CompanyStore"/>.
        /// </summary>
        Task<Nest.BulkResponse> BulkIndexCompanyStore(int AppId);

        /// <summary>
        /// Re-indexes every employee in the department or division, so that staff who moved are
        /// found under their new unit.
        /// </summary>
        Task<BulkResponse> BulkIndexEmployeesByDepartment(int DepartmentId);
        Task<BulkResponse> BulkIndexEmployeesByDivision(int DivisionId);
        /// <summary>
        /// Bulk delete <seealso cref="Event"/>.
        /// </summary>
        Task<BulkResponse> BulkDeleteEvent(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="Event"/>.
        /// </summary>
        Task<Nest.BulkResponse> BulkIndexEvent(int AppId);

        /// <summary>
        /// Removes every forum document of the given application.
        /// </summary>
        Task<BulkResponse> BulkDeleteForum(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="Forum"/>.
        /// </summary>
        Task<Nest.BulkResponse> BulkIndexForum(int AppId);

        /// <summary>
        /// Removes every graphic app document of the given application.
        /// </summary>
        Task<BulkResponse> BulkDeleteGraphicApp(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="GraphicApp"/>.
        /// </summary>
        Task<Nest.BulkResponse> BulkIndexGraphicApp(int AppId);

        /// <summary>
        /// Jobs and marketplace items take no AppId, so these bulk methods cover all of them at
        /// once.
        /// </summary>
        Task<Nest.BulkResponse> BulkDeleteJob();

        Task<Nest.BulkResponse> BulkIndexJob();

        /// <summary>
        /// Removes every library document of the given application.
        /// </summary>
        Task<BulkResponse> BulkDeleteLibrary(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="Library"/>.
        /// </summary>
        Task<Nest.BulkResponse> BulkIndexLibrary(int AppId);

        Task<Nest.BulkResponse> BulkDeleteMarketplace();

        Task<Nest.BulkResponse> BulkIndexMarketplace();

        /// <summary>
        /// Removes every support desk ticket of the given application.
        /// </summary>
        Task<Nest.BulkResponse> BulkDeleteSupportDesk(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="Ticket"/>.
        /// </summary>
        Task<Nest.BulkResponse> BulkIndexSupportDesk(int AppId);

        /// <summary>
        /// Removes every training calendar item of the given application.
        /// </summary>
        Task<Nest.BulkResponse> BulkDeleteTrainingCalendar(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="TrainingCalendar"/>.
        /// </summary>
        /// <param name="AppId">Filter to index by this application ID</param>
        Task<Nest.BulkResponse> BulkIndexTrainingCalendar(int AppId);

        /// <summary>
        /// The single-item methods below take IDs rather than models; an item inside an application
        /// is identified by AppId together with its own ID.
        /// </summary>
        Task<DeleteResponse> DeleteAppBuilderItem(int AppId, int ItemId);

        Task<Nest.IndexResponse> IndexAppBuilderItem(int AppId, int ItemId);

        Task<DeleteResponse> DeleteApplication(int AppId);

        Task<Nest.IndexResponse> IndexApplication(int AppId);

        Task<DeleteResponse> DeleteBlogPost(int AppId, int PostId);

        Task<Nest.IndexResponse> IndexBlogPost(int AppId, int PostId);

        Task<DeleteResponse> DeleteCompanyStoreItem(int AppId, int ItemId);

        Task<Nest.IndexResponse> IndexCompanyStoreItem(int AppId, int ItemId);

        /// <summary>
        /// Employees, forms, jobs, marketplace items, pages and sites are identified by their ID
        /// alone.
        /// </summary>
        Task<DeleteResponse> DeleteEmployee(int EmployeeId);

        Task<Nest.IndexResponse> IndexEmployee(int EmployeeId);

        Task<DeleteResponse> DeleteEventItem(int AppId, int ItemId);

        Task<Nest.IndexResponse> IndexEventItem(int AppId, int ItemId);

        Task<DeleteResponse> DeleteForm(int FormId);

        Task<Nest.IndexResponse> IndexForm(int FormId);

        Task<DeleteResponse> DeleteForumItem(int AppId, int ForumId);

        Task<Nest.IndexResponse> IndexForumItem(int AppId, int ForumId);

        Task<DeleteResponse> DeleteGraphicAppItem(int AppId, int ItemId);

        Task<Nest.IndexResponse> IndexGraphicAppItem(int AppId, int ItemId);

        Task<DeleteResponse> DeleteJob(int JobId);

        Task<Nest.IndexResponse> IndexJob(int JobId);

        /// <summary>
        /// Here JobId names the library item within the application, not a job.
        /// </summary>
        Task<DeleteResponse> DeleteLibraryItem(int AppId, int JobId);

        Task<Nest.IndexResponse> IndexLibraryItem(int AppId, int JobId);

        Task<DeleteResponse> DeleteMarketplaceItem(int ItemId);

        Task<Nest.IndexResponse> IndexMarketplaceItem(int ItemId);

        Task<DeleteResponse> DeletePage(int PageId);

        Task<Nest.IndexResponse> IndexPage(int PageId);

        /// <summary>
        /// Removes the document for the site itself.
        /// </summary>
        Task<DeleteResponse> DeleteSite(int SiteId);

        Task<Nest.IndexResponse> IndexSite(int SiteId);

        Task<DeleteResponse> DeleteSupportDeskTicket(int AppId, int ItemId);

        Task<Nest.IndexResponse> IndexSupportDeskTicket(int AppId, int ItemId);

        Task<DeleteResponse> DeleteTrainingCalendarItem(int AppId, int ItemId);

        Task<Nest.IndexResponse> IndexTrainingCalendarItem(int AppId, int ItemId);
    }
}
