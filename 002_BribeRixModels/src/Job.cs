/*
 * Flat model of a job posting for a Nest-backed search index, with posting number, company and
 * department text, qualifications, hours, salary, comments, a Breadcrumb path, tags and a
 * CompletionField; it has no logic.
 */
using System;
using Nest;

namespace BribeRix.Models
{
    /// <summary>
    /// model for `Jobs and Opportunities` app
    /// </summary>
    public class Job
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public string JobPostingNumber { get; set; }
        public string Title { get; set; }
        public string Company { get; set; }
        public string Division { get; set; }
        public string Department { get; set; }
        public string Qualifications { get; set; }
        /// <summary>
        /// Hours and Salary are free-text strings, so they sort and compare as text, not as
        /// numbers.
        /// </summary>
        public string Hours { get; set; }
        public string Salary { get; set; }
        public string Comments { get; set; }
        public string LinkDesc { get; set; }
        public string DocDesc { get; set; }
        public int CategoryID { get; set; }
        public DateTime Timestamp { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        public string[] Tags { get; set; }

        /// <summary>
        /// The underscore fields follow the normalized searchable-field naming described in Site.
        /// </summary>
        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }

    }
}
