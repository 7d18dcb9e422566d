using Nest;
using System;
using System.Linq;

namespace BribeRix.Models
{
    /// <summary>
    /// Information about a created application
    /// </summary>
    public class Application
    {
        /// <summary>
        /// Other indexed models also name their identifier Id, so keep this name consistent with
        /// them.
        /// </summary>
        public int Id { get; set; } //should use this name. almost all of the apps that we index document documents from use this name already. switching this to LibraryID probably wouldnt break anything, but its not all were iternal nomenclature
        public string AppFolder { get; set; }
        public string FilesFolder { get; set; }
        public string FileLinkTarget { get; set; }
        public string Title { get; set; }
        public int ParentSiteID { get; set; }
        public int BaseAssetID { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public DateTime Timestamp { get; set; }
        public int UserID { get; set; }
        public Breadcrumb Breadcrumb { get; set; }
        public CompletionField Suggest { get; set; }
        /// <summary>
        /// These three fields are the normalized search slots shared by the indexed models, ranked
        /// primary, then secondary, then regular.
        /// </summary>
        public string _primarySearch { get; set; }
        public string _secondarySearch { get; set; }
        public string _regularSearch { get; set; }

        /// <summary>
        /// True only when BaseAssetID equals 2000001, the value held in DOCUMENTASSETID.
        /// </summary>
        public bool IsDocumentsApp() => BaseAssetID == DOCUMENTASSETID;
        protected static readonly int DOCUMENTASSETID = 2000001;
    }
}
