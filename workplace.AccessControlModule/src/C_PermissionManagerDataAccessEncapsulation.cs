/*
 * Decides whether a user owns a site. PermissionManager opens or shares a database context and
 * delegates to PermissionManagerDataAccess. That class reads the site type from the caller's site
 * items, and only for the Oroszlany and Visegrad types asks SecurityManager to authorize the
 * site's folder against all folder ACLs. The id-based overload first builds an ItemURI and then
 * calls the URI overload, and a batch method applies the same test to many URIs. ObjectInfo and
 * its subclasses FolderInfo and DocumentLink hold ACL ids, assignment type, deleted state, creator
 * and a format or link id.
 */
using System.Linq;
using workplace.AccessControlCommon;
using System;
using System.Collections.Generic;
using Nornenia.Security;
using wpcommon;
using System.Collections;
using HierarchyModule;
using System.Data;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace workplace.AccessControlModule
{
    [Serializable()]
    public class Exceptions
    {
    }

    public class PermissionManager
    {
        /// <summary>
        /// Set once in the constructor and shared by both IsSiteOwner overloads.
        /// </summary>
        private readonly PermissionManagerDataAccess PermissionManagerDataAccess;

        public PermissionManager(PermissionManagerDataAccess dataAccess)
        {
            PermissionManagerDataAccess = dataAccess;
        }

        public bool IsSiteOwner(NorneniaUser user, int hierarchyId, int siteId, List<SiteItem> siteItems, NorneniaDBConnection dbConnArg = null, IDbTransaction dbTranArg = null)
        {
            // The caller's connection and transaction, null by default, go to
            // CreateOrShareConnection; the context is disposed when the using block ends.
            using (DBContext actualContext = ConfigurationFileManager.CreateOrShareConnection(dbConnArg, dbTranArg, false))
            {
                // The site type comes back through the out parameter but is dropped; callers get
                // only the boolean.
                HierarchySiteType hierarchySiteType;
                return PermissionManagerDataAccess.IsUserOwnerOfSite(actualContext.Connection, actualContext.Transaction, user, hierarchyId, siteId, siteItems, out hierarchySiteType);
            }
        }

        public bool IsSiteOwner(NorneniaUser user, ItemURI uri, List<SiteItem> siteItems, NorneniaDBConnection dbConnArg = null, IDbTransaction dbTranArg = null)
        {
            using (DBContext actualContext = ConfigurationFileManager.CreateOrShareConnection(dbConnArg, dbTranArg, false))
            {
                HierarchySiteType hierarchySiteType;
                return PermissionManagerDataAccess.IsUserOwnerOfSite(actualContext.Connection, actualContext.Transaction, user, uri, siteItems, out hierarchySiteType);
            }
        }
    }

    public class PermissionManagerDataAccess
    {
        public PermissionManagerDataAccess()
        {

        }

        public bool IsUserOwnerOfSite(NorneniaDBConnection con, IDbTransaction trans, NorneniaUser norneniaUser, int hierarchyId, int siteId, List<SiteItem> siteItems, out HierarchySiteType siteType)
        {
            // The full hierarchy is loaded only to read the root level's folder level id. Example:
            // hierarchy 5 and site 12 give a URI for hierarchy 5 with one item, that level id
            // paired with "12".
            Hierarchy hier = HierarchyModule.HierarchyModule.Instance.GetHierarchyFull(hierarchyId);
            ItemURI uri = new ItemURI(hierarchyId);
            uri.AddItem(hier.RootHierarchyLevel.FolderLevel.LevelID, siteId.ToString());

            return IsUserOwnerOfSite(con, trans, norneniaUser, uri, siteItems, out siteType);
        }

        public List<ItemURI> IsUserOwnerOfSites(NorneniaDBConnection con, IDbTransaction trans, NorneniaUser norneniaUser, IEnumerable<ItemURI> uris, List<SiteItem> siteItems)
        {
            var result = new List<ItemURI>();
            // ACLs are fetched once and reused for every URI, whereas the single-URI method
            // fetches them on each call.
            var allAcls = FolderAcl.GetAllFolderAcls();

            using (SecurityManager secmng = new SecurityManager(con, trans))
            {
                foreach (var uri in uris)
                {
                    // First throws InvalidOperationException when no site item has this URI's
                    // hierarchy id, so siteItems must cover every hierarchy in uris.
                    var siteType = siteItems.First(x => x.HierarchyId == uri.HierarchyID).SiteType;
                    // URIs whose site type is neither Oroszlany nor Visegrad are left out of the
                    // result without an authorization call.
                    if (siteType != HierarchySiteType.Oroszlany && siteType != HierarchySiteType.Visegrad)
                    {
                        continue;
                    }

                    FolderInfo folderInfo;
                    if (secmng.TryAuthorizeFolder(norneniaUser, uri, allAcls, true, out folderInfo, new List<NameValue>()))
                    {
                        result.Add(uri);
                    }
                }
            }

            // Authorized URIs keep their input order, and a URI given twice appears twice.
            return result;
        }

        public bool IsUserOwnerOfSite(NorneniaDBConnection con, IDbTransaction trans, NorneniaUser norneniaUser, ItemURI uri, List<SiteItem> siteItems, out HierarchySiteType siteType)
        {
            // The out value is assigned before the type check, so callers receive the site type
            // even when false is returned.
            siteType = siteItems.First(x => x.HierarchyId == uri.HierarchyID).SiteType;
            if (siteType != HierarchySiteType.Oroszlany && siteType != HierarchySiteType.Visegrad)
            {
                return false;
            }

            using (SecurityManager secmng = new SecurityManager(con, trans))
            {
                var allAcls = FolderAcl.GetAllFolderAcls();
                FolderInfo folderInfo;
                // The folder info produced by the authorization is not used; only the success flag
                // is returned.
                return secmng.TryAuthorizeFolder(norneniaUser, uri, allAcls, true, out folderInfo, new List<NameValue>());
            }
        }
    }

    /// <summary>
    /// The constructor overwrites every field, so the initial values (0 and AclAssignmentType.User)
    /// are never observed through it.
    /// </summary>
    public class ObjectInfo
    {
        int _creatorId = 0;
        int _aclId = 0;
        int _currentaclid = 0;
        AclAssignmentType _aclassignmenttype = AclAssignmentType.User;
        private int _deletedState = 0;

        /***********************************/
        /***********Konstruktors************/
        /***********************************/
        public ObjectInfo(int aclId, int currentAclId, AclAssignmentType aclAssignmentType, int deletedState, int creatorId)
        {
            AclId = aclId;
            AclAssignmentType = aclAssignmentType;
            DeletedState = deletedState;
            CreatorId = creatorId;
            CurrentAclId = currentAclId;

        }

        /************************************/
        /***********Properties***************/
        /************************************/


        public int CreatorId
        {
            get
            {
                return _creatorId;
            }

            set
            {
                _creatorId = value;
            }
        }

        public int AclId
        {
            get
            {
                return _aclId;
            }

            set
            {
                _aclId = value;
            }
        }
        /// <summary>
        /// Stored separately from AclId; the constructor takes both as distinct arguments.
        /// </summary>
        public int CurrentAclId
        {
            get
            {
                return _currentaclid;
            }

            set
            {
                _currentaclid = value;
            }
        }

        public AclAssignmentType AclAssignmentType
        {
            get
            {
                return _aclassignmenttype;
            }

            set
            {
                _aclassignmenttype = value;
            }
        }

        public int DeletedState
        {
            get
            {
                return _deletedState;
            }

            set
            {
                _deletedState = value;
            }
        }
    }

    public class FolderInfo : ObjectInfo
    {
        /// <summary>
        /// Readonly and exposed only through a getter, so the format id is fixed at construction.
        /// </summary>
        readonly int _formatId;

        /***********************************/
        /***********Konstruktors************/
        /***********************************/

        public FolderInfo(int aclId, int currentAclId, AclAssignmentType aclAssignmentType, int deletedState, int creatorId, int formatId) :
            base(aclId, currentAclId, aclAssignmentType, deletedState, creatorId)
        {
            _formatId = formatId;
        }


        /************************************/
        /***********Properties***************/
        /************************************/

        public int FormatId
        {
            get
            {
                return _formatId;
            }
        }
    }

    public class DocumentLink : ObjectInfo
    {
        int _linkId = 0;

        /***********************************/
        /***********Konstruktors************/
        /***********************************/

        public DocumentLink(int linkId, int aclId, int currentAclId, AclAssignmentType aclAssignmentType, int deletedState, int creatorId) : base(aclId, currentAclId, aclAssignmentType, deletedState, creatorId)
        {
            // The base constructor runs first, so the ACL fields are already set when the link id
            // is assigned.
            LinkId = linkId;
        }

        /************************************/
        /***********Properties***************/
        /************************************/

        public int LinkId
        {
            get
            {
                return _linkId;
            }

            set
            {
                _linkId = value;
            }
        }
    }
}
