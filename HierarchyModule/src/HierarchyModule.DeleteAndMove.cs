using System.Collections.Generic;
using System.Data;
using Nornenia.API;
using Nornenia.DB;
using workplace.server.usermodule;
using wpcommon;
using static Nornenia.DB.DBAccess;

namespace HierarchyModule
{
    /// <summary>
    /// Module members that the WCF service (document delete/purge, desk removal, document
    /// move and repository item move) calls on <see cref="HierarchyModule.Instance"/>; they hand the
    /// call on to the hierarchy manager.
    /// </summary>
    public partial class HierarchyModule
    {
        /// <summary>Deletes the documents (their hierarchy rows and archive documents).</summary>
        public void DeleteDocuments(NorneniaUser currentUser, List<ItemURI> docUris, string userMachineName)
        {
            hierarchyManager.DeleteDocuments(currentUser, docUris, userMachineName);
        }

        /// <summary>Removes the documents from the user's desk; returns the EIDs and URIs removed.</summary>
        public EidUriCollection DeleteDocumentsFromDesk(NorneniaUser currentUser, List<ItemURI> docUris, string userMachineName)
        {
            return hierarchyManager.DeleteDocumentsFromDesk(currentUser, docUris, userMachineName);
        }

        /// <summary>Removes the link of a document from its folder (the document stays archived).</summary>
        public void DeleteDocumentLink(NorneniaUser currentUser, ItemURI docItemUri, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            hierarchyManager.DeleteDocumentLink(currentUser, docItemUri, connection, transaction);
        }

        /// <summary>Updates links, shares and index entries after an item moved from oldItemUri to newItemUri.</summary>
        public ItemURI UpdateAfterMove(NorneniaUser norneniaUser, TenantConfig tenant, ItemURI oldItemUri, ItemURI newItemUri, DBContext systemDB, DBContext archiveDB)
        {
            return hierarchyManager.UpdateAfterMove(norneniaUser, tenant, oldItemUri, newItemUri, systemDB, archiveDB);
        }

        /// <summary>Links archived documents (text EIDs) into the item, as the caller (no root flag).</summary>
        public void InsertDocumentToHierarchy(NorneniaUser currentUser, ItemURI itemUri, IEnumerable<string> eidList, NorneniaDBConnection connection, IDbTransaction transaction, bool skipDocExists)
        {
            hierarchyManager.InsertDocumentToHierarchy(currentUser, itemUri, eidList, connection, transaction, skipDocExists);
        }

        /// <summary>Moves an item under another parent within the repository table of the target level.</summary>
        public void RepositoryMoveItem(NorneniaUser currentUser, ItemURI sourceItemUri, ItemURI targetItemUri, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            hierarchyManager.RepositoryMoveItem(currentUser, sourceItemUri, targetItemUri, connection, transaction);
        }
    }
}
