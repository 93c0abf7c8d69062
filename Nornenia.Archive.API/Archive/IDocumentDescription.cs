/*
 * Describes an archived document as read without its contents: its EID, archive and unit,
 * check-out state, version and modification data, deletion state, retention settings and its user
 * index fields. Nullable members such as CheckOutDate or the user ids may carry no value. Typed
 * look-ups of field values by name take a default value.
 */
using System;
using System.Collections.Generic;

namespace Nornenia.Archive
{
    /// <summary>
    /// The descriptive data of an archived document (identity, check-out state, versions, retention and
    /// the user index fields), as read without its contents.
    /// </summary>
    public partial interface IDocumentDescription
    {
        EID Eid { get; }
        short Archive { get; }
        short ArchiveUnit { get; }
        string DocID { get; }
        string Creator { get; }
        DateTime CreationDate { get; }
        CheckOutStatus CheckOutStatus { get; }
        string CheckOutUser { get; }
        string CheckOutMachine { get; }
        int? CheckOutUserId { get; }
        DateTime? CheckOutDate { get; }
        int Version { get; }
        DateTime LastModifiedDate { get; }
        string LastModifiedUser { get; }
        string LastModifiedMachine { get; }
        int? DocCreatorId { get; }
        int? LastModifiedId { get; }
        bool ExtensionExists { get; }
        int ContentCount { get; }
        bool IsShelvedVersion { get; }
        DocumentType DocumentType { get; }
        short DeletedState { get; }
        bool IsDeleted { get; }
        /// <summary>
        /// The explicit retention and storage-scheme settings are the only members with setters;
        /// all others are read-only here.
        /// </summary>
        int? ExplicitRetentionTimeMonths { get; set; }
        DateTime? ExplicitRetentionDate { get; set; }
        int ExplicitStorageSchemeId { get; set; }
        IDictionary<string, IDescValue> UserProps { get; }
        T GetUserValue<T>(string name, T defValue);
        T GetValue<T>(string name, T defValue);
    }
}
