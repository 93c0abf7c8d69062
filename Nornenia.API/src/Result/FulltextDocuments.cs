/*
 * Holds one full-text group for a single TextUri: its folder and level data, breadcrumb, master
 * item properties, access and share ids, and the matching documents, all exposed as a serializable
 * data contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Nornenia.API.Result
{
    [DataContract]
    [DebuggerDisplay("TextUri={TextUri}")]
    public class FulltextDocuments
    {
        [DataMember]
        public string TextUri { get; set; }
        [DataMember]
        public long FolderLevelId { get; set; }
        [DataMember]
        public string BreadCrumb { get; set; }
        [DataMember]
        public int LevelId { get; set; }
        [DataMember]
        public List<FulltextColumnValue> MasterItemProperties { get; set; }
        [DataMember]
        public string MasterItemAclIds { get; set; }
        [DataMember]
        public int ParentFolderAclIdWithDocRight { get; set; }
        [DataMember]
        public List<int> ShareIds { get; set; }
        [DataMember]
        public List<FulltextColumn> DocumentProperties { get; set; }
        [DataMember]
        public List<FulltextDocument> Documents { get; set; }

        /// <summary>
        /// Starts all four lists empty so that callers appending to them never meet null; TextUri
        /// and BreadCrumb stay null until they are set.
        /// </summary>
        public FulltextDocuments()
        {
            MasterItemProperties = new List<FulltextColumnValue>();
            DocumentProperties = new List<FulltextColumn>();
            Documents = new List<FulltextDocument>();
            ShareIds = new List<int>();
        }
    }
}
