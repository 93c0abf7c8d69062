// Stand-in for the archive server (stubs/ArchiveServer): a document (description and contents).
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.Archive;

namespace Nornenia.ArchiveServer.Stub
{
    /// <summary>
    /// A document as read from the stand-in server, or a template (no DocID yet) to be filled and stored.
    /// </summary>
    public partial class StubDocument : IDocument
    {
        private readonly FieldDictionary userProps = new FieldDictionary();
        private readonly List<IContent> contents = new List<IContent>();
        private int? retentionMonths;
        private DateTime? retentionDate;
        private int storageSchemeId;
        private bool descChanged;

        public StubDocument(EID eid)
        {
            Eid = eid;
        }

        public EID Eid { get; internal set; }

        public short Archive
        {
            get { return Eid.Archive; }
        }

        public short ArchiveUnit
        {
            get { return Eid.ArchiveUnit; }
        }

        public string DocID
        {
            get { return Eid.DocID; }
        }

        /// <summary>A template has not been stored yet.</summary>
        public bool IsTemplate
        {
            get { return string.IsNullOrEmpty(Eid.DocID); }
        }

        public string Creator { get; internal set; }

        public DateTime CreationDate { get; internal set; }

        public CheckOutStatus CheckOutStatus { get; internal set; }

        public string CheckOutUser { get; internal set; }

        public string CheckOutMachine { get; internal set; }

        public int? CheckOutUserId { get; internal set; }

        public DateTime? CheckOutDate { get; internal set; }

        public int Version { get; internal set; }

        /// <summary>The document's current version when this one was read (equals Version unless an older one was read).</summary>
        internal int CurrentVersion { get; set; }

        public DateTime LastModifiedDate { get; internal set; }

        public string LastModifiedUser { get; internal set; }

        public string LastModifiedMachine { get; internal set; }

        public int? DocCreatorId { get; internal set; }

        public int? LastModifiedId { get; internal set; }

        public bool ExtensionExists
        {
            get { return contents.Any(c => c.ExtensionCount > 0); }
        }

        /// <summary>The number of contents; a description read without contents keeps the stored count.</summary>
        public int ContentCount
        {
            get { return ContentsLoaded ? contents.Count : StoredContentCount; }
        }

        internal bool ContentsLoaded { get; set; }

        internal int StoredContentCount { get; set; }

        public bool IsShelvedVersion
        {
            get { return !IsTemplate && Version != CurrentVersion; }
        }

        public DocumentType DocumentType { get; internal set; }

        public short DeletedState { get; internal set; }

        public bool IsDeleted
        {
            get { return DeletedState != 0; }
        }

        public int? ExplicitRetentionTimeMonths
        {
            get { return retentionMonths; }
            set { retentionMonths = value; descChanged = true; }
        }

        public DateTime? ExplicitRetentionDate
        {
            get { return retentionDate; }
            set { retentionDate = value; descChanged = true; }
        }

        public int ExplicitStorageSchemeId
        {
            get { return storageSchemeId; }
            set { storageSchemeId = value; descChanged = true; }
        }

        public IDictionary<string, IDescValue> UserProps
        {
            get { return userProps; }
        }

        internal FieldDictionary Fields
        {
            get { return userProps; }
        }

        public T GetUserValue<T>(string name, T defValue)
        {
            return DescValues.Get(userProps, name, defValue);
        }

        /// <summary>A system field (DocID, Version, Creator ...) by its name, else the index field.</summary>
        public T GetValue<T>(string name, T defValue)
        {
            object own;
            switch ((name ?? string.Empty).ToUpperInvariant())
            {
                case "DOCID": own = DocID; break;
                case "EID": own = Eid.TextEid; break;
                case "VERSION": own = Version; break;
                case "CREATOR": own = Creator; break;
                case "CREATIONDATE": own = CreationDate; break;
                case "LASTMODIFIEDDATE": own = LastModifiedDate; break;
                case "LASTMODIFIEDUSER": own = LastModifiedUser; break;
                case "CHECKOUTUSER": own = CheckOutUser; break;
                case "DELETEDSTATE": own = DeletedState; break;
                default: return GetUserValue(name, defValue);
            }
            return own == null ? defValue : DescValues.ConvertTo<T>(own);
        }

        public IList<IContent> Contents
        {
            get { return contents; }
        }

        public bool Changed
        {
            get { return descChanged || contents.Any(c => c.Changed); }
        }

        public IContent GetContentByID(string conID)
        {
            return contents.FirstOrDefault(c => string.Equals(c.ConId, conID, StringComparison.Ordinal));
        }

        public bool HasContent(ContentType type)
        {
            return contents.Any(c => c.ContentType == type);
        }

        public void DeleteContentByID(string conID)
        {
            IContent content = GetContentByID(conID);
            if (content == null)
            {
                throw new ArgumentException(string.Format("Document {0} has no content '{1}'.", Eid, conID), nameof(conID));
            }
            contents.Remove(content);
            descChanged = true;
        }

        /// <summary>An empty document of the same archive unit.</summary>
        public IDocument CreateTemplate()
        {
            return new StubDocument(new EID(Eid.Location, Eid.Archive, Eid.ArchiveUnit));
        }

        internal void MarkStored()
        {
            descChanged = false;
        }
    }
}
