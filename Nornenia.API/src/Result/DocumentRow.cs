namespace Nornenia.API.Result
{
    using System.Diagnostics;
    using System.Linq;
    using Nornenia.Archive;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    ///<summary>
    ///Document search result with required columns
    /// </summary>
    [DataContract]
    [DebuggerDisplay("docid={DocId} name={DocumentName}")]
    public class DocumentRow : IDocumentRow, IRowDescription
    {        
        /// <summary>
        /// Checked (user selected)
        /// </summary>
        [DataMember]
        public bool Checked { get; set; }

        /// <summary>
        /// Hierarchy name for document
        /// </summary>
        [DataMember]
        public string HierarchyName { get; set; }

        /// <summary>
        /// Record Id
        /// </summary>
        [DataMember]
        public string DocId { get; set; }

        /// <summary>
        /// Eid
        /// </summary>
        [DataMember]
        public string Eid { get; set; }

        /// <summary>
        /// Document Name
        /// </summary>
        [DataMember]
        public string DocumentName { get; set; }

        /// <summary>
        /// Count of documents content.
        /// </summary>
        [DataMember]
        public int ContentCount { get; set; }

        /// <summary>
        /// Is document indexed.
        /// </summary>
        [DataMember]
        public bool? Indexed { get; set; }

        /// <summary>
        /// Checkout status.
        /// </summary>
        [DataMember]
        public CheckOutStatus CheckOutStatus { get; set; }

        /// <summary>
        /// The full name of the document creator [optional field]
        /// </summary>
        [DataMember]
        public string CreatorName { get; set; }

        /// <summary>
        /// The user id of the document creator [optional field]
        /// </summary>
        [DataMember]
        public int CreatorId { get; set; }

        /// <summary>
        /// The date when the document was added [optional field]
        /// </summary>
        [DataMember]
        public System.DateTime CreatedDate { get; set; }

        /// <summary>
        /// The full name of the person who has currently checked-out the document [optional field]
        /// </summary>
        [DataMember]
        public string CheckoutName { get; set; }

        /// <summary>
        /// The machine that the document was checked-out from [optional field]
        /// </summary>
        [DataMember]
        public string CheckoutMachine { get; set; }

        /// <summary>
        /// The full name of person to perform the last modification to the document [optional field]
        /// </summary>
        [DataMember]
        public string LastModifiedBy { get; set; }

        /// <summary>
        /// The date of the last modification [optional field]
        /// </summary>
        [DataMember]
        public System.DateTime LastModifiedDate { get; set; }

        /// <summary>
        /// The repository id of the containing hierarchy [optional field]
        /// </summary>
        [DataMember]
        public int HierarchyId { get; set; }

        /// <summary>
        /// The id of the hierarchy level [optional field]
        /// </summary>
        [DataMember]
        public int LevelId { get; set; }

        /// <summary>
        /// The id of the repository of the hierarchy [optional field]
        /// </summary>
        [DataMember]
        public int RepositoryId { get; set; }

        /// <summary>
        /// The version no of the document, identifies the current version of the document [optional field]
        /// </summary>
        [DataMember]
        public int Version { get; set; }

        /// <summary>
        /// The number that identifies if and how a document has been deleted [optional field]
        /// </summary>
        [DataMember]
        public short DeletedState { get; set; }

        /// <summary>
        /// An array with urls to the document contents [optional field]
        /// </summary>
        [DataMember]
        public List<string> ItemUris { get; set; }

        /// <summary>
        /// The url of the document text file [optional field]
        /// </summary>
        [DataMember]
        public string TextUri { get; set; }

        /// <summary>
        /// The id of the access control list that document [optional field]
        /// </summary>
        [DataMember]
        public int AclId { get; set; }

        /// <summary>
        /// Indicates whether permission is explicitly set on document or retrieved from  hierarchy level. [optional field]
        /// </summary>
        [DataMember]
        public bool ExplicitAcl { get; set; }

        /// <summary>
        /// Required columns.
        /// </summary>
        [DataMember]
        public Dictionary<string, ColumnValue> Properties { get; set; }

        /// <summary>
        /// properties list
        /// </summary>
        [DataMember]
        public List<ColumnValue> PropertiesList { get { return Properties.Values.ToList(); } internal set { } } // to allow serialization
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public DocumentRow()
        {
            // Properties and ItemUris start empty so callers can add to them at once.
            // PropertiesList reads Properties.Values on every call, so if Properties is later set
            // to null, reading PropertiesList throws NullReferenceException. PropertiesList also
            // has no setter and builds a new list on each read, so changes to the returned list do
            // not reach Properties; edit the dictionary instead. The list follows the dictionary's
            // enumeration order, not the order in which the columns were requested. Replacing
            // Properties with a dictionary that uses a different key comparer changes how column
            // names are matched but not what PropertiesList returns.
            Properties = new Dictionary<string, ColumnValue>();
            // A row with no content URIs keeps an empty list rather than null.
            ItemUris = new List<string>();
        }
    }
}
