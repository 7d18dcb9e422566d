/*
 * Builds intranet URLs for search results by prefixing the "IntranetRoot" app setting to a page
 * path and its query string. Overloads with fewer ids first load the record through a repository
 * command to fill in the missing blog, category or subcategory id. AppBuilderLink and
 * AppBuilderLinkTarget follow the same path: load the record and its field dictionary, find the
 * app's Name-type field, then branch on that field's link type. Settings are read again on every
 * call, and the class holds no state beyond the two injected services.
 */
using BribeRix.Database;
using BribeRix.Database.Command.AppBuilderFields;
using BribeRix.Database.Command.AppBuilderLinks;
using BribeRix.Database.Command.Apps;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.Blogs;
using BribeRix.Database.Command.CompanyStores;
using BribeRix.Database.Command.Forms;
using BribeRix.Database.Command.Forums;
using BribeRix.Database.Command.TrainingCalendars;
using BribeRix.Models;
using System;

namespace BribeRix.Services
{
    public class SearchResultLinkService : ISearchResultLinkService
    {
        protected IRepository Repository;
        protected IAppSettingService AppSettingService;

        public SearchResultLinkService(IRepository repository, IAppSettingService appSettingService)
        {
            this.Repository = repository;
            this.AppSettingService = appSettingService;
        }

        /// <summary>
        /// Starts from the detail-view URL and replaces it only when the Name field links to a
        /// stored link record or to an uploaded file.
        /// </summary>
        public string AppBuilderLink(int appId, int id)
        {
            // These loads run outside the try, so a failure here reaches the caller instead of
            // falling back to the default link.
            var appBuilderCommand = new FindAppBuilder(Repository, appId, id);
            appBuilderCommand.execute();
            var appBuilder = appBuilderCommand.Result();
            appBuilder.AppId = appId;
            var fieldsCommand = new AppBuilderFields(Repository, appId, id);
            fieldsCommand.execute();
            appBuilder.Fields = fieldsCommand.Result();
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            // With root R, appId 12 and id 34, this gives R/Apps/detail_view.cfm?MenuID=12&ID=34,
            // which is returned whenever no override below applies.
            var detailLink = intranetRoot.Value + $"/Apps/detail_view.cfm?MenuID={appBuilder.AppId}&ID={appBuilder.Id}";

            // Any exception in the override logic is swallowed. detailLink is reassigned only as
            // the last step of each branch, so it stays at the default.
            try
            {
                AppBuilderLink link = null;

                var abFieldQuery = new FindAppBuilderFieldByAppAndFieldType(Repository, appBuilder.AppId, (int)AppBuilderFieldTypes.Name);
                if (abFieldQuery.execute())
                {
                    var abField = abFieldQuery.Result();

                    if (abField != null && abField.LinkType.Equals((byte)AppBuilderLinkTypes.LinkField) && abField.LinkFieldID != null)
                    {
                        // The link field is addressed by column name, so LinkFieldID 7 reads
                        // "FIELD7". A non-numeric value makes Convert.ToInt32 throw, which the
                        // catch absorbs. A null string converts to 0.
                        string column = "FIELD" + abField.LinkFieldID.ToString();
                        if (appBuilder.Fields.ContainsKey(column))
                        {
                            appBuilder.Fields.TryGetValue(column, out string value);
                            var linkQuery = new FindAppBuilderLink(Repository, Convert.ToInt32(value));
                            if (linkQuery.execute())
                            {
                                link = linkQuery.Result();
                            }
                        }

                        // An empty LinkAddress keeps the default detail view rather than returning
                        // an empty URL.
                        if (link != null && link.LinkAddress != "")
                        {
                            detailLink = link.LinkAddress;
                        }
                    }
                    else if (abField != null && abField.LinkType.Equals((byte)AppBuilderLinkTypes.UploadedFile) && appBuilder.FileUploadID != null)
                    {
                        var directFilePath = AppSettingService.FindAppSetting("directFilePath");
                        var drive = AppSettingService.FindAppSetting("Drive");
                        // When directFilePath differs from Drive, the file is served through
                        // secure_file.cfm. Otherwise PDFs use fileaccess/open and everything else
                        // uses fileaccess/fetch. The comparison with "pdf" is case-sensitive, so
                        // "PDF" goes to fetch.
                        if (directFilePath.Value != drive.Value)
                        {
                            detailLink = intranetRoot.Value + $"/includes/secure_file.cfm?menuID={appBuilder.AppId}&ID={appBuilder.Id}";
                        }
                        else
                        {
                            if (appBuilder.FileType == "pdf")
                            {
                                detailLink = intranetRoot.Value + $"/fileaccess/open?assetID={appBuilder.AppId}&itemID={appBuilder.Id}";
                            }
                            else
                            {
                                detailLink = intranetRoot.Value + $"/fileaccess/fetch?assetID={appBuilder.AppId}&itemID={appBuilder.Id}";
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //If there is an exception just ignore.
            }

            return detailLink;
        }

        /// <summary>
        /// Repeats AppBuilderLink's conditions so the target agrees with the URL it chose. The
        /// result is "_self" unless a link record or uploaded file overrides it.
        /// </summary>
        public string AppBuilderLinkTarget(int appId, int id)
        {
            var appBuilderCommand = new FindAppBuilder(Repository, appId, id);
            appBuilderCommand.execute();
            var appBuilder = appBuilderCommand.Result();
            appBuilder.AppId = appId;
            var fieldsCommand = new AppBuilderFields(Repository, appId, id);
            fieldsCommand.execute();
            appBuilder.Fields = fieldsCommand.Result();
            var target = "_self";

            try
            {
                AppBuilderLink link = null;

                // The application is loaded inside the try. Any exception from it or from the
                // field lookups leaves target as "_self".
                var appQuery = new FindApplication(Repository, appBuilder.AppId);
                appQuery.execute();
                Application application = appQuery.Result();

                var abFieldQuery = new FindAppBuilderFieldByAppAndFieldType(Repository, appBuilder.AppId, (int)AppBuilderFieldTypes.Name);
                if (abFieldQuery.execute())
                {
                    var abField = abFieldQuery.Result();

                    if (abField != null && abField.LinkType.Equals((byte)AppBuilderLinkTypes.LinkField) && abField.LinkFieldID != null)
                    {
                        string column = "FIELD" + abField.LinkFieldID.ToString();
                        if (appBuilder.Fields.ContainsKey(column))
                        {
                            appBuilder.Fields.TryGetValue(column, out string value);
                            var linkQuery = new FindAppBuilderLink(Repository, Convert.ToInt32(value));
                            if (linkQuery.execute())
                            {
                                link = linkQuery.Result();
                            }
                        }

                        if (link != null && link.LinkAddress != "")
                        {
                            // Only a non-empty link address switches to the application's
                            // FileLinkTarget, the same case in which AppBuilderLink uses that
                            // address.
                            target = application.FileLinkTarget;
                        }
                    }
                    else if (abField != null && abField.LinkType.Equals((byte)AppBuilderLinkTypes.UploadedFile) && appBuilder.FileUploadID != null)
                    {
                        // Uploaded files take the application's target whichever of
                        // AppBuilderLink's three file URLs was built.
                        target = application.FileLinkTarget;
                    }
                }
            }
            catch (Exception e)
            {
                //If there is an exception just ignore.
            }

            return target;
        }

        /// <summary>
        /// appLink is placed between the root and the query string, so "/Apps/index.cfm" with appId
        /// 5 gives R/Apps/index.cfm?appID=5.
        /// </summary>
        public string ApplicationLink(string appLink, int appId)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + appLink + String.Format("?appID={0}", appId.ToString());
        }

        public string BlogPostLink(int appId, int blogId, int id)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/Blogs/view.cfm?section=blogs&include=posts&MenuID={0}&BlogID={1}&PostID={2}", appId, blogId, id); 
        }

        /// <summary>
        /// The blog id is not supplied, so the post is looked up to get its BlogID before the same
        /// URL is built as in the three-id overload.
        /// </summary>
        public string BlogPostLink(int appId, int id)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            var postQuery = new FindBlogPost(Repository, appId, id);
            postQuery.execute();
            var blogPost = postQuery.Result();
            return intranetRoot.Value + String.Format("/Blogs/view.cfm?section=blogs&include=posts&MenuID={0}&BlogID={1}&PostID={2}", appId, blogPost.BlogID, id);
        }

        public string CompanyStoreLink(int appId, int categoryId, int subCategoryId, int id)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/CompanyStore/view.cfm?MenuID={0}&CategoryID={1}&SubcategoryID={2}&ID={3}&template=item", appId, categoryId, subCategoryId, id);
        }

        /// <summary>
        /// Loads the store item to obtain its CategoryID and SubCategoryID, then builds the same
        /// URL as the four-id overload.
        /// </summary>
        public string CompanyStoreLink(int appId, int id)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            var companyStoreQuery = new FindCompanyStore(Repository, appId, id);
            companyStoreQuery.execute();
            var companyStore = companyStoreQuery.Result();
            return intranetRoot.Value + String.Format("/CompanyStore/view.cfm?MenuID={0}&CategoryID={1}&SubcategoryID={2}&ID={3}&template=item", appId, companyStore.CategoryID, companyStore.SubCategoryID, id);
        }

        public string EmployeeLink(int employeeId)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/EmployeeDirectory/view_detail.cfm?ID={0}", employeeId);
        }

        public string EventLink(int appId, int eventId)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/EventsCalendar/event_view.cfm?MenuID={0}&ID={1}", appId, eventId);
        }
        
        /// <summary>
        /// Type 5 returns the caller's link unchanged, with no root prefix, and defaults to "".
        /// Type 4 goes through fileaccess/fetch with a fixed assetID=7. Every other type opens
        /// viewform.cfm. The root is read even when it goes unused.
        /// </summary>
        public string FormLink(int formTypeId, int formId, string link = "")
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");

            if (formTypeId == 5)
                return link;
            else if (formTypeId == 4)
                return intranetRoot.Value + String.Format("/index.cfm/fileaccess/fetch?assetID=7&itemID={0}", formId);
            else
                return intranetRoot.Value + String.Format("/forms/viewform.cfm?formID={0}", formId);
        }

        /// <summary>
        /// Same rules as the other overload, but the type and the external link come from the
        /// stored form record.
        /// </summary>
        public string FormLink(int formId)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            var formQuery = new FindForm(Repository, formId);
            formQuery.execute();
            var form = formQuery.Result();
            if (form.FormTypeID == 5)
                return form.Link;
            else if (form.FormTypeID == 4)
                return intranetRoot.Value + String.Format("/index.cfm/fileaccess/fetch?assetID=7&itemID={0}", formId);
            else
                return intranetRoot.Value + String.Format("/forms/viewform.cfm?formID={0}", formId);
        }

        public string ForumLink(int appId, int forumId, int categoryId)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/Forum/thread_display.cfm?menuid={0}&id={1}&CategoryID={2}", appId, forumId, categoryId);
        }

        /// <summary>
        /// Looks up the forum only to supply its CategoryID to the three-argument URL format.
        /// </summary>
        public string ForumLink(int appId, int forumId)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            var forumQuery = new FindForum(Repository, appId, forumId);
            forumQuery.execute();
            var forum = forumQuery.Result();
            return intranetRoot.Value + String.Format("/Forum/thread_display.cfm?menuid={0}&id={1}&CategoryID={2}", appId, forumId, forum.CategoryID);
        }

        public string GraphicAppLink(int appId, int categoryId, int id)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/GraphicApp/item.cfm?MenuID={0}&CategoryID={1}&ID={2}", appId, categoryId, id);
        }

        /// <summary>
        /// The id is written before CategoryID in the query, the reverse of the parameter order,
        /// and "?&amp;" starts the query string.
        /// </summary>
        public string JobLink(int categoryId, int id)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/JobPostings/view_detail.cfm?&ID={0}&CategoryID={1}", id, categoryId);
        }

        /// <summary>
        /// As in JobLink, the URL puts ID before CategoryID while the parameters take categoryId
        /// first.
        /// </summary>
        public string LibraryLink(int appId, int categoryId, int id)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/Library/library_view.cfm?MenuID={0}&ID={1}&CategoryID={2}", appId, id, categoryId);
        }

        /// <summary>
        /// The query order is ID, CategoryID, MenuID, the reverse of the parameter order.
        /// </summary>
        public string MarketplaceLink(int appId, int categoryId, int id)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/Marketplace/item_view.cfm?ID={0}&CategoryID={1}&MenuID={2}", id, categoryId, appId);
        }

        /// <summary>
        /// Pages and sites share Site/view.cfm and differ only in whether pageID or siteID is
        /// passed.
        /// </summary>
        public string PageLink(int pageId)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/Site/view.cfm?pageID={0}", pageId);
        }

        public string SiteLink(int siteId)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/Site/view.cfm?siteID={0}", siteId);
        }

        /// <summary>
        /// The query always includes action=Create.
        /// </summary>
        public string TicketLink(int appId, int formId)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/SupportDesk/view.cfm?appID={0}&FormID={1}&action=Create", appId, formId);
        }

        public string TrainingLink(int appId, int categoryId, int id)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            return intranetRoot.Value + String.Format("/Training/view.cfm?menuid={0}&CategoryID={1}&ID={2}&section=course_view", appId, categoryId, id);
        }

        /// <summary>
        /// The training calendar record is loaded to supply its CategoryID, and the URL matches the
        /// three-id overload.
        /// </summary>
        public string TrainingLink(int appId, int id)
        {
            var intranetRoot = AppSettingService.FindAppSetting("IntranetRoot");
            var trainingQuery = new FindTrainingCalendar(Repository, appId, id);
            trainingQuery.execute();
            var trainingCalendar = trainingQuery.Result();
            return intranetRoot.Value + String.Format("/Training/view.cfm?menuid={0}&CategoryID={1}&ID={2}&section=course_view", appId, trainingCalendar.CategoryID, id);
        }
    }
}
