/*
 * Sets the link fields on a search result from the hit that produced it. It picks a case from the
 * content kind that ResultMapper.KindOf derives from the hit's index name. Each case reads that
 * kind's id fields from the hit source and passes them to the matching LinkService builder.
 */
using BribeRix.Models;
using Nest;
using System;

namespace BribeRix.Services
{
    public partial class SearchService : ISearchService
    {
        /// <summary>
        /// Only Link is assigned, except for appbuilder, which also sets LinkTarget. A kind with no
        /// case leaves both fields as they were, since the switch has no default.
        /// </summary>
        private void SetLink(Models.Result model, IHit<object> hit)
        {
            // The source is read dynamically, so each field name and cast is checked only at run
            // time, when its case executes.
            dynamic source = hit.Source;
            // The content type is taken from the hit's index name.
            switch (Models.Extensions.Mapper.ResultMapper.KindOf(hit.Index))
            {
                case "appbuilder":
                    // Link and LinkTarget are built from the same appId and id pair.
                    model.Link = LinkService.AppBuilderLink((int)source.appId, (int)source.id);
                    model.LinkTarget = LinkService.AppBuilderLinkTarget((int)source.appId, (int)source.id);
                    break;
                case "application":
                    // Application links are built from the stored link string plus the id, not
                    // from an appId.
                    model.Link = LinkService.ApplicationLink((string)source.link, (int)source.id);
                    break;
                case "blogpost":
                    model.Link = LinkService.BlogPostLink((int)source.appId, (int)source.blogID, (int)source.id);
                    break;
                case "companystore":
                    model.Link = LinkService.CompanyStoreLink((int)source.appId, (int)source.categoryID, (int)source.subCategoryID, (int)source.id);
                    break;
                case "employee":
                    model.Link = LinkService.EmployeeLink((int)source.id);
                    break;
                case "event":
                    model.Link = LinkService.EventLink((int)source.appId, (int)source.id);
                    break;
                case "form":
                    // The argument order differs from case to case and follows each builder's
                    // parameters; here the link string comes last.
                    model.Link = LinkService.FormLink((int)source.formTypeID, (int)source.id, (string)source.link);
                    break;
                case "forum":
                    // The id is passed before categoryID here, unlike the graphicapp, library and
                    // marketplace cases.
                    model.Link = LinkService.ForumLink((int)source.appId, (int)source.id, (int)source.categoryID);
                    break;
                case "graphicapp":
                    model.Link = LinkService.GraphicAppLink((int)source.appId, (int)source.categoryID, (int)source.id);
                    break;
                case "job":
                    model.Link = LinkService.JobLink((int)source.categoryID, (int)source.id);
                    break;
                case "library":
                    model.Link = LinkService.LibraryLink((int)source.appId, (int)source.categoryID, (int)source.id);
                    break;
                case "marketplace":
                    model.Link = LinkService.MarketplaceLink((int)source.appId, (int)source.categoryID, (int)source.id);
                    break;
                case "page":
                    model.Link = LinkService.PageLink((int)source.id);
                    break;
                case "site":
                    model.Link = LinkService.SiteLink((int)source.id);
                    break;
                case "ticket":
                    model.Link = LinkService.TicketLink((int)source.appId, (int)source.id);
                    break;
                case "trainingcalendar":
                    // Training calendar hits use TrainingLink, whose name does not match the kind
                    // string.
                    model.Link = LinkService.TrainingLink((int)source.appId, (int)source.categoryID, (int)source.id);
                    break;
            }
        }
    }
}
