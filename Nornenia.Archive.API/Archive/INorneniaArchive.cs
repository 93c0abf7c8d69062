using System;
using System.Collections.Generic;

namespace Nornenia.Archive
{
    /// <summary>
    /// A logged-in session on the archive server: documents are retrieved, stored, changed, versioned and
    /// purged through it. Members that take or give database connections are in INorneniaArchive.DB.cs.
    /// </summary>
    public partial interface INorneniaArchive
    {
        /// <summary>Location id of the archive server; the first part of every EID it issues.</summary>
        short Location { get; }

        /// <summary>
        /// In raw mode documents are stored and read as given: the server fills no index fields of its
        /// own (version, modification data) and applies no field defaults.
        /// </summary>
        bool RawMode { get; set; }

        /// <summary>Id of the archive used when none is named.</summary>
        short DefaultArchive { get; }

        // --- archives and units ---
        IList<ArchiveInfo> ListArchives();
        IList<ArchiveInfo> ListArchives(bool includeUnits);
        IList<ArchiveInfo.UnitInfo> ListArchivesUnit(short archiveId);
        short GetArchiveID(string archiveName);
        string GetArchiveName(short archiveId);
        void GetArchiveAndUnitID(string archiveName, string archiveUnitName, out short archiveId, out short archiveUnitId);
        TableNames GetTableName(short archiveId, short archiveUnitId);
        string GetDBSchemeForArchive(short archiveId);
        IList<StorageSchemeInfo> ListStorageSchemes(short archiveId, short archiveUnitId);
        IList<Stamp> AvailableStampsForAll(short archiveId, short archiveUnitId);
        IList<Stamp> AvailableStampsForUser(short archiveId, short archiveUnitId);
        bool IsFileAllowed(short archiveId, short archiveUnitId, string fileName, long fileSize);

        // --- reading ---
        IDocument Retrieve(EID eid);
        /// <summary>A given version of the document; version 0 is the current one.</summary>
        IDocument Retrieve(EID eid, int version);
        IDocumentDescription RetrieveDesc(EID eid);
        IDocumentDescription RetrieveDesc(EID eid, int version);
        IDocument RetrieveByDesc(short archiveId, short archiveUnitId, DescValue[] descValues);
        IList<IDocumentDescription> SearchDocumentsDesc(short archiveId, short archiveUnitId, DescValue[] descValues);
        /// <summary>
        /// EIDs of the documents of the unit matching all parameters, at most <paramref name="maxCount"/>
        /// (-1 = no limit); <paramref name="truncated"/> tells whether more matched.
        /// </summary>
        IList<EID> SearchEids(short archiveId, short archiveUnitId, SearchParam[] searchParams, int maxCount, out bool truncated);
        IContent RetrieveContent(short archiveId, short archiveUnitId, string conId);
        IDictionary<string, object> RetrieveMetaData(EID eid, string conId);
        FileOut GetFile(FileID id);
        IList<IDocumentDescription> VersionListDesc(EID eid);
        IList<IDocument> VersionListAll(EID eid);
        bool HasExtension(EID eid, ExtensionType type);

        // --- writing ---
        /// <summary>An empty document of the archive unit, to be filled and stored.</summary>
        IDocument DocTemplate(short archiveId, short archiveUnitId);
        /// <summary>An empty content of the archive unit, to be filled and added to a document.</summary>
        IContent ConTemplate(short archiveId, short archiveUnitId);
        IExtension ExtTemplate();
        /// <summary>Stores the document: a template becomes a new document, a retrieved one a new version. Returns its EID.</summary>
        EID Archive(IDocument document);
        void ChangeDoc(EID eid, IDocument changedDescription, ContentChange[] contentChanges);
        void SetExtension(short archiveId, short archiveUnitId, string conId, IExtension extension);
        IContent CopyContent(IContent content, short archiveId, short archiveUnitId, bool copyExtensions);
        EID CopyDocument(EID source, short archiveId, short archiveUnitId, IEnumerable<DescValue> descValues, DocumentArchiveOptions options);
        EID RewriteDocument(EID eid, IList<int> versions, int? retentionTimeMonths, int storageSchemeId, IEnumerable<DescValue> additions);
        /// <summary>Removes every version of the document except those listed (0 = the current one).</summary>
        void CleanVersion(EID eid, IEnumerable<int> keepVersions);

        // --- check-out and life cycle ---
        CheckOutStatus CheckOut(EID eid);
        void CheckIn(EID eid);
        void DeleteLogical(EID eid);
        void RestoreLogical(EID eid);
        void Delete(EID eid);
        int Purge(EID eid);

        /// <summary>Writes the audit entry for the document; <paramref name="success"/> tells whether the audited action worked.</summary>
        void WriteLogEntry(EID eid, Nornenia.Audit.AuditLogEntry entry, bool success);
        /// <summary>
        /// Removes the document and its files for good. <paramref name="onPurgeFile"/> (may be null) is
        /// called for each file removed; returning false stops with a UserAbortException. Returns the number
        /// of files removed, -1 when the document does not exist; throws DocumentIsModifiedException when it
        /// was changed after <paramref name="lastModified"/> and DocumentIsProtectedException before its
        /// retention date.
        /// </summary>
        int Purge(EID eid, Func<PurgeFileInfo, bool> onPurgeFile, DateTime? lastModified);
    }
}
