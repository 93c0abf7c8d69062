using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.API;
using Nornenia.Archive;

namespace Nornenia.WCF
{
    /// <summary>
    /// A document as the service sends and receives it (DocumentCreate/Modify/Copy/Move/Retrieve):
    /// Desc holds the index values, Contents the files; the remaining members are the archive's
    /// read-only document data that DocumentRetrieve fills in (UnifyWcf maps them to HierarchyDocument).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.WCF")]
    public partial class NorneniaDocument
    {
        public NorneniaDocument()
        {
            Desc = new List<NameValue>();
            Contents = new List<NorneniaContent>();
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<NameValue> Desc { get; set; }

        [DataMember]
        public List<NorneniaContent> Contents { get; set; }

        /// <summary>Archive id; null for a document not archived yet.</summary>
        public EID Eid { get; set; }

        /// <summary>Text form of Eid, which is what travels over the wire.</summary>
        [DataMember]
        public string EidText
        {
            get { return Eid == null ? null : Eid.TextEid; }
            set { Eid = string.IsNullOrEmpty(value) ? null : new EID(value); }
        }

        /// <summary>0 = not deleted; 1 or more = deleted (value of the repository's deleted_state).</summary>
        [DataMember]
        public int DeletedState { get; set; }

        [DataMember]
        public int ContentCount { get; set; }

        [DataMember]
        public DocumentType DocumentType { get; set; }

        [DataMember]
        public int Version { get; set; }

        [DataMember]
        public string CreatorName { get; set; }

        [DataMember]
        public int CreatorId { get; set; }

        [DataMember]
        public DateTime CreationDate { get; set; }

        [DataMember]
        public DateTime LastModifiedDate { get; set; }

        [DataMember]
        public string LastModifiedUser { get; set; }

        [DataMember]
        public string LastModifiedMachine { get; set; }

        [DataMember]
        public CheckOutStatus CheckOutStatus { get; set; }

        [DataMember]
        public string CheckOutUser { get; set; }

        [DataMember]
        public int? CheckOutUserId { get; set; }

        [DataMember]
        public DateTime? CheckOutDate { get; set; }

        [DataMember]
        public string CheckOutMachine { get; set; }
    }
}
