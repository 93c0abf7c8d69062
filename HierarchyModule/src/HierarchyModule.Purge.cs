using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.API;
using workplace.server.usermodule;
using static Nornenia.DB.DBAccess;

namespace HierarchyModule
{
    /// <summary>
    /// Module members that the scheduled jobs (CleanUpJob, PurgeJob) call on
    /// <see cref="HierarchyModule.Instance"/>; they hand the call on to the hierarchy manager.
    /// </summary>
    public partial class HierarchyModule
    {
        /// <summary>Purges one document (archive content and its rows in the hierarchy).</summary>
        public void PurgeDocument(NorneniaUser currentUser, ItemURI docUri, string userMachineName)
        {
            hierarchyManager.PurgeDocument(currentUser, docUri, userMachineName);
        }

        /// <summary>
        /// Purges the documents; <paramref name="callback"/> gets each file and each finished document
        /// (false stops), <paramref name="lastModified"/> refuses documents changed after it.
        /// </summary>
        public void PurgeDocumentList(NorneniaUser currentUser, List<ItemURI> docUris, string userMachineName, Func<DocumentPurgeFileInfo, bool> callback, DateTime? lastModified)
        {
            hierarchyManager.PurgeDocumentList(currentUser, docUris, userMachineName, callback, lastModified);
        }

        /// <summary>
        /// Links archived documents (text EIDs) into the item. <paramref name="asRoot"/>: the caller
        /// links as the tenant's root user (the jobs); the manager links without a rights check
        /// either way, so the flag only documents the call.
        /// </summary>
        public void InsertDocumentToHierarchy(NorneniaUser currentUser, ItemURI itemUri, IEnumerable<string> eidList, NorneniaDBConnection connection, IDbTransaction transaction, bool skipDocExists, bool asRoot)
        {
            hierarchyManager.InsertDocumentToHierarchy(currentUser, itemUri, eidList, connection, transaction, skipDocExists);
        }
    }
}
