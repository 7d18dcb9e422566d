/*
 * Turns Elasticsearch search hits into Result view models. Typed hits go through one From overload
 * per document type. Each copies fields from its source, then hands off to SetHighlights, which
 * swaps in a highlighted description fragment. Untyped hits go through the dynamic From: it reads
 * the hit's index name, maps it to a kind with KindOf and the IndexKinds prefix table, and chooses
 * the fields to copy by that kind. Every overload writes the same local-time date string, an empty
 * Link and a "_self" LinkTarget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nest;

namespace BribeRix.Models.Extensions.Mapper
{
    /// <summary>
    /// Extension methods that fill a Result from an Elasticsearch hit, one overload per document
    /// type plus a dynamic overload that switches on the kind its index name gives. Each overload writes Id,
    /// Category, Title, Text, dates, Link, LinkTarget, Breadcrumb and TableID, so a caller can
    /// reuse one Result instance and still overwrite those fields.
    /// </summary>
    public static class ResultMapper
    {
        /// <summary>
        /// Ordered prefix table: KindOf takes the first key that the index name starts with. A key
        /// that is a prefix of another key must therefore come after it, or it would capture that
        /// index; no key here is currently a prefix of another. The short key "librar" matches
        /// names starting with "library" and "libraries" alike. Each Value must also appear as a
        /// case label in the dynamic From.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] IndexKinds =
        {
            new KeyValuePair<string, string>("appbuilderdata", "appbuilder"),
            new KeyValuePair<string, string>("documents", "appbuilder"),
            new KeyValuePair<string, string>("apps", "application"),
            new KeyValuePair<string, string>("blogposts", "blogpost"),
            new KeyValuePair<string, string>("companystore", "companystore"),
            new KeyValuePair<string, string>("employees", "employee"),
            new KeyValuePair<string, string>("events", "event"),
            new KeyValuePair<string, string>("forms", "form"),
            new KeyValuePair<string, string>("forum", "forum"),
            new KeyValuePair<string, string>("graphicapp", "graphicapp"),
            new KeyValuePair<string, string>("jobs", "job"),
            new KeyValuePair<string, string>("librar", "library"),
            new KeyValuePair<string, string>("marketplaces", "marketplace"),
            new KeyValuePair<string, string>("pages", "page"),
            new KeyValuePair<string, string>("sites", "site"),
            new KeyValuePair<string, string>("sdforms", "ticket"),
            new KeyValuePair<string, string>("trainingcalendar", "trainingcalendar"),
        };

        /// <summary>
        /// The kind of document an index holds, from its name: "forum60" gives "forum", "sdforms" gives "ticket".
        /// An unknown name gives "".
        /// </summary>
        public static string KindOf(string index)
        {
            // StartsWith here is case-sensitive and uses the current culture, so "Forum60" matches
            // nothing. When no key matches, FirstOrDefault returns a default KeyValuePair whose
            // Value is null, and the ?? turns that into "". A null index throws
            // NullReferenceException inside the lambda.
            return IndexKinds.FirstOrDefault(k => index.StartsWith(k.Key)).Value ?? "";
        }

        #region dynamic
        /// <summary>
        /// Map dynamic
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<dynamic> hit)
        {
            // Filled from breadcrumb.path before the switch, with each element's key and value
            // cast to string. When breadcrumb is null the list stays empty, so Breadcrumb becomes
            // an empty array rather than null.
            var breadcrumbs = new List<KeyValuePair<string, string>>();

            if (hit.Source.breadcrumb != null)
            {
                foreach (var c in hit.Source.breadcrumb.path)
                {
                    breadcrumbs.Add(new KeyValuePair<string, string>((string)c.key, (string)c.value));
                }
            }

            // Both start empty, so an index of unknown kind still yields "" for Category and Text.
            // Title and CategoryID are not touched in that case and keep whatever the Result
            // already held.
            var category = "";
            var text = "";
            // hit.Id must be a decimal integer string. A non-numeric id throws FormatException,
            // one beyond Int32 range throws OverflowException, and a null id gives 0.
            model.Id = Convert.ToInt32(hit.Id);
            // An IndexKinds value with no matching case label here falls through to default, which
            // writes neither Title nor CategoryID.
            switch (KindOf(hit.Index))
            {
                case "appbuilder":
                    category = "AppbuilderData";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    model.CategoryID = hit.Source.categoryID;
                    break;
                // This kind, like employee, page, site and ticket, does not write CategoryID, so a
                // reused Result keeps the previous hit's value.
                case "application":
                    category = "Application";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    break;
                case "blogpost":
                    category = "BlogPosts";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    // Blog posts fill CategoryID from blogID rather than categoryID.
                    model.CategoryID = hit.Source.blogID;
                    break;
                case "companystore":
                    category = "CompanyStore";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    model.CategoryID = hit.Source.categoryID;
                    break;
                case "employee":
                    category = "Employee";
                    // Employees show their job description as text and their full name as title.
                    text = hit.Source.jobDesc;
                    model.Title = hit.Source.fullName;
                    // A jobDesc highlight replaces the source text. The description-highlight loop
                    // after the switch runs later, so a description highlight on the same hit
                    // would still win over both.
                    foreach (var highlight in hit.Highlight)
                    {
                        if (highlight.Key == "jobDesc")
                        {
                            // Only the first fragment is used; an empty fragment list sets text to
                            // null.
                            text = highlight.Value.FirstOrDefault();
                        }
                    }
                    break;
                case "event":
                    category = "Event";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    // A null categoryID assigns null, which needs CategoryID to be a nullable int.
                    model.CategoryID = hit.Source.categoryID;
                    break;
                case "form":
                    category = "Form";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    model.CategoryID = hit.Source.categoryID;
                    break;
                case "forum":
                    category = "Forum";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    model.CategoryID = hit.Source.categoryID;
                    break;
                case "graphicapp":
                    category = "GraphicApp";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    model.CategoryID = hit.Source.categoryID;
                    break;
                case "job":
                    category = "JobPostings";
                    // Job postings show the company name as their text, not a description.
                    text = hit.Source.company;
                    model.Title = hit.Source.title;
                    model.CategoryID = hit.Source.categoryID;
                    break;
                case "library":
                    category = "Library";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    model.CategoryID = hit.Source.categoryID;
                    break;
                case "marketplace":
                    category = "Marketplace";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    model.CategoryID = hit.Source.categoryID;
                    break;
                case "page":
                    category = "Page";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    break;
                case "site":
                    category = "Site";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    break;
                case "ticket":
                    category = "SDForm";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    break;
                case "trainingcalendar":
                    category = "Training";
                    text = hit.Source.description;
                    model.Title = hit.Source.title;
                    model.CategoryID = hit.Source.categoryID;
                    break;
                // Unknown kinds skip every kind-specific field; the shared fields below are still
                // written.
                default:
                    break;
            }

            model.Category = category;
            // The dynamic timestamp goes through Convert.ToDateTime and then ToLocalTime, which
            // treats a value of Unspecified kind as UTC. The format gives the full month name, a
            // two-digit day and a four-digit year, then a literal "at" with an unpadded 12-hour
            // hour. Minutes and the AM/PM designator follow with no space between them, all in the
            // current culture.
            model.LastModified = Convert.ToDateTime(hit.Source.timestamp).ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            // Same value left unformatted; the timestamp is converted a second time here.
            model.LastModifiedDate = Convert.ToDateTime(hit.Source.timestamp).ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = breadcrumbs.ToArray();
            // Runs after the switch, so a description highlight overrides the source text of any
            // kind, including the employee jobDesc highlight. Highlight keys are unique, so at
            // most one entry matches.
            foreach (var highlight in hit.Highlight)
            {
                if (highlight.Key == "description")
                {
                    text = highlight.Value.FirstOrDefault();
                }
            }
            model.Text = text;
            // appId is copied for every kind, unknown ones included. The typed Application, Page
            // and Site overloads set TableID to null instead.
            model.TableID = hit.Source.appId;
        }
        #endregion

        /// <summary>
        /// Shared last step of every typed overload. It must run after Text is set from the source,
        /// because it overwrites Text only when a description highlight exists and otherwise leaves
        /// it alone. It checks no other highlight field, so a typed Employee hit ignores jobDesc
        /// highlights that the dynamic overload uses. An empty fragment list sets Text to null.
        /// </summary>
        private static void SetHighlights<T>(this Result model, IHit<T> hit) where T : class
        {
            foreach (var highlight in hit.Highlight)
            {
                if (highlight.Key == "description")
                {
                    model.Text = highlight.Value.FirstOrDefault();
                }
            }
        }

        #region strongly-typed

        /// <summary>
        /// Map AppBuilder
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<AppBuilder> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "AppbuilderData";
            // Timestamp is already a DateTime here, so only the local-time conversion and the same
            // format string as the dynamic path apply.
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            // The typed overloads read Breadcrumb.Path directly, with no null check. A source with
            // a null Breadcrumb throws NullReferenceException after Id, Category, the dates, Link
            // and LinkTarget have already been written.
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            // AppBuilder hits show in results under the category name "AppbuilderData", the same
            // as the dynamic appbuilder case.
            model.CategoryID = hit.Source.CategoryID;
            model.SetHighlights(hit);
        }


        /// <summary>
        /// Map Application
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Application> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "Application";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            // TableID is cleared rather than read from the source, and CategoryID is not written,
            // so it keeps its prior value.
            model.TableID = null;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map BlogPost
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<BlogPost> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "BlogPosts";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            // BlogID fills CategoryID, matching the dynamic blogpost case.
            model.CategoryID = hit.Source.BlogID;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map CompanyStore
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<CompanyStore> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "CompanyStore";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            // Company store hits read AppId and CategoryID straight from the typed source.
            model.TableID = hit.Source.AppId;
            model.CategoryID = hit.Source.CategoryID;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map Employee
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Employee> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "Employee";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            // JobDesc is the text; SetHighlights below replaces it only when a description
            // highlight exists.
            model.Text = hit.Source.JobDesc;
            model.Title = hit.Source.FullName;
            // Employee hits set no CategoryID.
            model.TableID = hit.Source.AppId;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map Event
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Event> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "Event";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            // Events take their text from OneLineDesc, whereas the dynamic event case reads
            // description.
            model.Text = hit.Source.OneLineDesc;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            model.CategoryID = hit.Source.CategoryID;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map Form
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Form> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "Form";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            // Forms take their text from OneLineDesc, whereas the dynamic form case reads
            // description.
            model.Text = hit.Source.OneLineDesc;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            model.CategoryID = hit.Source.CategoryID;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map Forum
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Forum> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "Forum";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            // Forum hits map field for field the same way as the dynamic forum case.
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            model.CategoryID = hit.Source.CategoryID;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map GraphicApps
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<GraphicApp> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "GraphicApp";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            // Graphic app hits map field for field the same way as the dynamic graphicapp case.
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            model.CategoryID = hit.Source.CategoryID;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map Job
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Job> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "JobPostings";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            // Company is the text here too, as in the dynamic job case; SetHighlights can still
            // replace it with a description fragment.
            model.Text = hit.Source.Company;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            model.CategoryID = hit.Source.CategoryID;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map Library
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Library> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "Library";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            // Library hits map field for field the same way as the dynamic library case.
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            model.CategoryID = hit.Source.CategoryID;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map Marketplace
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Marketplace> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "Marketplace";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            // Marketplace text comes from OneLineDesc, whereas the dynamic marketplace case reads
            // description.
            model.Text = hit.Source.OneLineDesc;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            model.CategoryID = hit.Source.CategoryID;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map Page
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Page> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "Page";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            // TableID is cleared and CategoryID is left as it was, as in the Application overload.
            model.TableID = null;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map Site
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Site> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            model.Category = "Site";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            // Site hits get a null Breadcrumb, not an empty array, so code reading Breadcrumb on a
            // Result can see either. Because Breadcrumb.Path is never read, a Site source without
            // a breadcrumb does not throw.
            model.Breadcrumb = null;
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            // TableID is cleared here as well; CategoryID is not written.
            model.TableID = null;
            model.SetHighlights(hit);
        }

        /// <summary>
        /// Map Ticket
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<Ticket> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            // The category name "SDForm" matches the dynamic ticket case. Tickets write no
            // CategoryID.
            model.Category = "SDForm";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            model.SetHighlights(hit);
        }


        /// <summary>
        /// Map TrainingCalendar
        /// </summary>
        /// <param name="model"></param>
        /// <param name="hit"></param>
        public static void From(this Result model, IHit<TrainingCalendar> hit)
        {
            model.Id = Convert.ToInt32(hit.Id);
            // Training calendar hits appear under the category name "Training", the same as the
            // dynamic trainingcalendar case.
            model.Category = "Training";
            model.LastModified = hit.Source.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy 'at' h:mmtt");
            model.LastModifiedDate = hit.Source.Timestamp.ToLocalTime();
            model.Link = "";
            model.LinkTarget = "_self";
            model.Breadcrumb = hit.Source.Breadcrumb.Path.ToArray();
            model.Text = hit.Source.Description;
            model.Title = hit.Source.Title;
            model.TableID = hit.Source.AppId;
            // CategoryID comes straight from the source; a null value needs CategoryID to be a
            // nullable int.
            model.CategoryID = hit.Source.CategoryID;
            model.SetHighlights(hit);
        }

        #endregion
    }
}
