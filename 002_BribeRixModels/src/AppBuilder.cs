/*
 * Shape of one App Builder item as a search document. It holds the item's own columns alongside
 * NEST's Attachment and CompletionField types, plus three search strings named like the ones
 * EmployeeIndexingService fills on its Employee documents.
 */
using Nest;
using System;
using System.Collections.Generic;

namespace BribeRix.Models
{
    /// <summary>
    /// model for `App Builder` app items
    /// </summary>
    public class AppBuilder
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int CategoryID { get; set; }
        public int? FileUploadID { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string Content { get; set; }
        public string FileUploadPath { get; set; }
        public Attachment Attachment { get; set; }
        public DateTime Timestamp { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        public string[] Tags { get; set; }
        public Dictionary<string, string> Fields { get; set; }

        /// <summary>
        /// These underscore-prefixed names match the search fields that EmployeeIndexingService
        /// maps to its lowercase_stop analyzer for Employee.
        /// </summary>
        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }
    }
}
