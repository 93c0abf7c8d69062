using System;
using Nornenia.API;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf
    {
        /// <summary>
        /// Locks of documents the current user may read: his own locks, and all locks in the sites he administers.
        /// Document URIs are not expanded through links (see <see cref="DocumentListLocksWithLinks"/>).
        /// </summary>
        [Obsolete("Replaced with DocumentListLocksWithLinks(). Will be removed after 2020.4!", true)]
        public DocumentLockInfos DocumentListLocks()
        {
            return ListLocksOfCurrentUser(false);
        }

        /// <summary>
        /// Locks of documents the current user may read, each document URI expanded to the links that show it
        /// (the user's own locks and all locks in the sites he administers).
        /// </summary>
        public DocumentLockInfos DocumentListLocksWithLinks()
        {
            return ListLocksOfCurrentUser(true);
        }

        private DocumentLockInfos ListLocksOfCurrentUser(bool withLinks, [System.Runtime.CompilerServices.CallerMemberName] string operation = "")
        {
            try
            {
                var user = norneniaWcf.CurrentNorneniaUser;
                var administrable = GetAdministrableItemUris(user);
                return GetDocumentLocks(withLinks, user, null, administrable);
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, "Listing the document locks failed.", operation);
            }
        }
    }
}
