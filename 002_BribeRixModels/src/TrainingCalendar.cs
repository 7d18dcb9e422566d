/*
 * Flat model of a training calendar entry for a Nest-backed search index, with location,
 * instructor, comment and file fields, a Nest Attachment, five generic text fields, a Breadcrumb
 * path, tags and a CompletionField; it has no logic.
 */
using Nest;
using System;

namespace BribeRix.Models
{
    /// <summary>
    /// model for 'Training Calendar' app
    /// </summary>
    public class TrainingCalendar
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public int ParentSiteID { get; set; }
        public int UserID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int CategoryID { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Category is a text value held next to CategoryID, and nothing here keeps the two in
        /// step.
        /// </summary>
        public string Category { get; set; }
        public string Location { get; set; }
        public string Instructor { get; set; }
        public string LinkDesc { get; set; }
        public string DocDesc { get; set; }
        public string FileName { get; set; }
        public string Content { get; set; }
        public string FileUploadPath { get; set; }
        public Attachment Attachment { get; set; }
        public string Comments { get; set; }
        public string RegistrantComments { get; set; }
        /// <summary>
        /// Five generic text slots with no fixed meaning in this model; the code that fills them
        /// decides their use.
        /// </summary>
        public string TextFieldOne { get; set; }
        public string TextFieldTwo { get; set; }
        public string TextFieldThree { get; set; }
        public string TextFieldFour { get; set; }
        public string TextFieldFive { get; set; }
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
