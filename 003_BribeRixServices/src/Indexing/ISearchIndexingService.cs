using BribeRix.Database.Search;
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
        Task<IDeleteIndexResponse> DeleteAllIndices();

        /// <summary>
        /// Rebuilds all content; one bulk response comes back for each bulk request it makes.
        /// </summary>
        Task<Nest.IBulkResponse[]> BulkIndexAll();

        /// <summary>
        /// Indexes only content belonging to the given site, again with one response per bulk
        /// request.
        /// </summary>
        Task<Nest.IBulkResponse[]> BulkIndexAllBySite(int SiteId);

        /// <summary>
        /// Removes that site's content from the index, returning one response per bulk request.
        /// </summary>
        Task<Nest.IBulkResponse[]> BulkDeleteAllBySite(int SiteId);

        /// <summary>
        /// Bulk delete <seealso cref="AppBuilder"/> by <paramref name="AppId"/>.
        /// </summary>
        /// <param name="AppId">Filter to delete by this appliction ID</param>
        Task<IBulkResponse> BulkDeleteAppBuilder(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="AppBuilder"/> by <paramref name="AppId"/>
        /// </summary>
        /// <param name="AppId">Filter to index by this application ID</param>
        Task<Nest.IBulkResponse> BulkIndexAppBuilder(int AppId);

        /// <summary>
        /// The archived variants handle archived AppBuilder items of the application apart from its
        /// current ones.
        /// </summary>
        Task<IBulkResponse> BulkDeleteArchivedAppBuilder(int AppId);

        Task<Nest.IBulkResponse> BulkIndexArchivedAppBuilder(int AppId);

        /// <summary>
        /// Bulk delete blog by <paramref name="BlogID"/>.
        /// </summary>
        Task<IBulkResponse> BulkDeleteByBlog(int AppId, int BlogID);

        /// <summary>
        /// Removes every company store document of the given application.
        /// </summary>
        Task<Nest.IBulkResponse> BulkDeleteCompanyStore(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="CompanyStore"/>.
        /// </summary>
        Task<Nest.IBulkResponse> BulkIndexCompanyStore(int AppId);

        /// <summary>
        /// Re-indexes every employee in the department or division, so that staff who moved are
        /// found under their new unit.
        /// </summary>
        Task<IBulkResponse> BulkIndexEmployeesByDepartment(int DepartmentId);
        Task<IBulkResponse> BulkIndexEmployeesByDivision(int DivisionId);
        /// <summary>
        /// Bulk delete <seealso cref="Event"/>.
        /// </summary>
        Task<IBulkResponse> BulkDeleteEvent(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="Event"/>.
        /// </summary>
        Task<Nest.IBulkResponse> BulkIndexEvent(int AppId);

        /// <summary>
        /// Removes every forum document of the given application.
        /// </summary>
        Task<IBulkResponse> BulkDeleteForum(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="Forum"/>.
        /// </summary>
        Task<Nest.IBulkResponse> BulkIndexForum(int AppId);

        /// <summary>
        /// Removes every graphic app document of the given application.
        /// </summary>
        Task<IBulkResponse> BulkDeleteGraphicApp(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="GraphicApp"/>.
        /// </summary>
        Task<Nest.IBulkResponse> BulkIndexGraphicApp(int AppId);

        /// <summary>
        /// Jobs and marketplace items take no AppId, so these bulk methods cover all of them at
        /// once.
        /// </summary>
        Task<Nest.IBulkResponse> BulkDeleteJob();

        Task<Nest.IBulkResponse> BulkIndexJob();

        /// <summary>
        /// Removes every library document of the given application.
        /// </summary>
        Task<IBulkResponse> BulkDeleteLibrary(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="Library"/>.
        /// </summary>
        Task<Nest.IBulkResponse> BulkIndexLibrary(int AppId);

        Task<Nest.IBulkResponse> BulkDeleteMarketplace();

        Task<Nest.IBulkResponse> BulkIndexMarketplace();

        /// <summary>
        /// Removes every support desk ticket of the given application.
        /// </summary>
        Task<Nest.IBulkResponse> BulkDeleteSupportDesk(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="Ticket"/>.
        /// </summary>
        Task<Nest.IBulkResponse> BulkIndexSupportDesk(int AppId);

        /// <summary>
        /// Removes every training calendar item of the given application.
        /// </summary>
        Task<Nest.IBulkResponse> BulkDeleteTrainingCalendar(int AppId);

        /// <summary>
        /// Bulk index <seealso cref="TrainingCalendar"/>.
        /// </summary>
        /// <param name="AppId">Filter to index by this application ID</param>
        Task<Nest.IBulkResponse> BulkIndexTrainingCalendar(int AppId);

        /// <summary>
        /// The single-item methods below take IDs rather than models; an item inside an application
        /// is identified by AppId together with its own ID.
        /// </summary>
        Task<IDeleteResponse> DeleteAppBuilderItem(int AppId, int ItemId);

        Task<Nest.IIndexResponse> IndexAppBuilderItem(int AppId, int ItemId);

        Task<IDeleteResponse> DeleteApplication(int AppId);

        Task<Nest.IIndexResponse> IndexApplication(int AppId);

        Task<IDeleteResponse> DeleteBlogPost(int AppId, int PostId);

        Task<Nest.IIndexResponse> IndexBlogPost(int AppId, int PostId);

        Task<IDeleteResponse> DeleteCompanyStoreItem(int AppId, int ItemId);

        Task<Nest.IIndexResponse> IndexCompanyStoreItem(int AppId, int ItemId);

        /// <summary>
        /// Employees, forms, jobs, marketplace items, pages and sites are identified by their ID
        /// alone.
        /// </summary>
        Task<IDeleteResponse> DeleteEmployee(int EmployeeId);

        Task<Nest.IIndexResponse> IndexEmployee(int EmployeeId);

        Task<IDeleteResponse> DeleteEventItem(int AppId, int ItemId);

        Task<Nest.IIndexResponse> IndexEventItem(int AppId, int ItemId);

        Task<IDeleteResponse> DeleteForm(int FormId);

        Task<Nest.IIndexResponse> IndexForm(int FormId);

        Task<IDeleteResponse> DeleteForumItem(int AppId, int ForumId);

        Task<Nest.IIndexResponse> IndexForumItem(int AppId, int ForumId);

        Task<IDeleteResponse> DeleteGraphicAppItem(int AppId, int ItemId);

        Task<Nest.IIndexResponse> IndexGraphicAppItem(int AppId, int ItemId);

        Task<IDeleteResponse> DeleteJob(int JobId);

        Task<Nest.IIndexResponse> IndexJob(int JobId);

        /// <summary>
        /// Here JobId names the library item within the application, not a job.
        /// </summary>
        Task<IDeleteResponse> DeleteLibraryItem(int AppId, int JobId);

        Task<Nest.IIndexResponse> IndexLibraryItem(int AppId, int JobId);

        Task<IDeleteResponse> DeleteMarketplaceItem(int ItemId);

        Task<Nest.IIndexResponse> IndexMarketplaceItem(int ItemId);

        Task<IDeleteResponse> DeletePage(int PageId);

        Task<Nest.IIndexResponse> IndexPage(int PageId);

        /// <summary>
        /// Removes the document for the site itself.
        /// </summary>
        Task<IDeleteResponse> DeleteSite(int SiteId);

        Task<Nest.IIndexResponse> IndexSite(int SiteId);

        Task<IDeleteResponse> DeleteSupportDeskTicket(int AppId, int ItemId);

        Task<Nest.IIndexResponse> IndexSupportDeskTicket(int AppId, int ItemId);

        Task<IDeleteResponse> DeleteTrainingCalendarItem(int AppId, int ItemId);

        Task<Nest.IIndexResponse> IndexTrainingCalendarItem(int AppId, int ItemId);
    }
}
