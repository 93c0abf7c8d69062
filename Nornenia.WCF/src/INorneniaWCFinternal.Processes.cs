/*
 * Declares the in-process operations: process and user look-ups, time-based restores of documents
 * and folders, folder document listings, setting and version look-ups, and the write-back of
 * converted documents. DBContext comes from the static import of DBAccess, and FileInfo from
 * System.IO carries the converted files.
 */
using System;
using System.IO;
using Nornenia.API;
using static Nornenia.DB.DBAccess;

namespace Nornenia.WCF
{
    /// <summary>
    /// The in-process operations that NorneniaWCF implements explicitly
    /// (INorneniaWCFinternal.X): process/user look-ups, restores, document listings, settings,
    /// versions and the conversion write-back.
    /// </summary>
    public partial interface INorneniaWCFinternal
    {
        NorneniaProcessResponse GetProcessByIntID(int userId, int processId);

        NorneniaUserResponse GetAllUsers();

        DocumentRestoreResponse RestoreDocument(string[] uris, DateTime time, string comment);

        FolderRestoreResponse RestoreFolder(string uri, DateTime time, string comment, DateRange dateRange);

        /// <summary>
        /// Unlike RestoreDocument, which takes one time and comment for all its uris, this takes a
        /// separate request item list next to the uris.
        /// </summary>
        DocumentRestoreMultipleResponse RestoreDocuments(string[] uris, RestoreRequestItem[] restoreRequestItems);

        FolderRestoreMultipleResponse RestoreFolders(DateTime restoreTime, string comment, DateRange dateRange, string[] folderUris);

        /// <summary>
        /// Takes a DBContext from the caller; the overload below has the same parameters without
        /// one.
        /// </summary>
        IFileListingElement[] GetDocumentList(DBContext db, int userId, int tenantId, string folderURI, string repositoryName);

        IFileListingElement[] GetDocumentList(int userId, int tenantId, string folderURI, string repositoryName);

        string GetSetting(string name);

        FindVersionResponse FindVersions(string uriVersionQuery);

        bool DocumentExists(ItemURI uri);

        void RenameConvertedDocument(ItemURI itemUri, string examineText);

        /// <summary>
        /// Takes the new name itself, where RenameConvertedDocument takes an examine text.
        /// </summary>
        void RenameConvertedDocument_v28(ItemURI itemUri, string newName);

        void CheckBackConvertedDocument(ItemURI itemUri, FileInfo[] filepathDBInfos, string examineText);

        DocumentDeleteResult RestoreConvertedWithVersionNumber(ItemURI uri, int versionNumber, FileInfo[] filepathDBInfos, string conversionProfileName);
    }
}
