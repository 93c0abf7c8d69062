/*
 * Access-control operations on documents: granting rights to a member set, a user or a group on
 * behalf of a creator, applying a named ACL, testing one right for one user, and setting an
 * implicit ACL by EID.
 */
using System.Collections.Generic;
using Nornenia.Archive;

namespace Nornenia.API
{
    public interface IACLModule
    {
        void SetDocumentRight(INornenia4User Creator, IDocumentInfo Doc, IGroupMembers Members, Dictionary<DocumentRights, bool> Rights);
        void SetDocumentRight(INornenia4User Creator, IDocumentInfo Doc, INornenia4User User, Dictionary<DocumentRights, bool> Rights);
        void SetDocumentRight(INornenia4User Creator, IDocumentInfo Doc, INornenia4Group Group, Dictionary<DocumentRights, bool> Rights);
        void SetDocumentRight(IDocumentInfo Doc, string aclName);
        bool IsDocumentRightAllowed(IDocumentInfo Doc, INornenia4User User, DocumentRights DocRight);
        void SetDocumentImplicitAcl(Nornenia.Archive.EID eid);
    }
}
