namespace workplace.AccessControlModule
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Nornenia.API;
    using Nornenia.Security;
    using workplace.AccessControlCommon;
    using static Nornenia.DB.DBAccess;
    using DocumentRights = Nornenia.Security.DocumentRights;

    /// <summary>
    /// The ACL reading and re-evaluation members of AccessControlModule that Services and other members call.
    /// </summary>
    public partial class AccessControlModule
    {
        /// <summary>
        /// The ACLs with their assigned rights: one ACL (aclId) or all non-generated ACLs of a tenant
        /// (and of the global tenant 0), optionally of one object type. Read with
        /// DataAccess.CmdGetAccessControlList: one row per granted right of a user or a group; the right
        /// synonym is taken as the folder or document right of that name, by the ACL's object type.
        /// </summary>
        public List<AccessControlList> GetAccessControlList(int? aclId, int? tenantId, AclObjectType? aclType)
        {
            var result = new List<AccessControlList>();
            var byId = new Dictionary<int, AccessControlList>();

            using (NorneniaDBConnection connection = _dataaccess.Connection)
            using (NorneniaDBCommand command = _dataaccess.CmdGetAccessControlList(connection, aclId, tenantId, aclType))
            {
                if (aclId.HasValue)
                {
                    command.SetParamValue("@ACL_ID", aclId.Value);
                }
                if (aclType.HasValue)
                {
                    command.SetParamValue("@OBJECTTYPE_ID", GetObjectTypeId(aclType.Value));
                }

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = ConvertValue<int>(reader, "ACL_ID", 0);
                        AccessControlList acl;
                        if (!byId.TryGetValue(id, out acl))
                        {
                            acl = new AccessControlList
                            {
                                AclId = id,
                                AclName = ConvertValue<string>(reader, "ACL_NAME", ""),
                                Description = ConvertValue<string>(reader, "ACL_DESCRIPTION", ""),
                                AclType = aclType ?? AclObjectType.NotSet,
                                TenantId = tenantId ?? 0,
                                AssignedRights = new List<AssignedRights>(),
                            };
                            byId.Add(id, acl);
                            result.Add(acl);
                        }

                        // Only granted rights count (PERMISSION 1).
                        if (ConvertValue<int>(reader, "PERMISSION", 0) != 1)
                        {
                            continue;
                        }

                        int userId = ConvertValue<int>(reader, "USER_ID", 0);
                        int groupId = ConvertValue<int>(reader, "GROUP_ID", 0);
                        AssignedRights assigned = acl.AssignedRights.FirstOrDefault(r => r.UserId == userId && r.GroupId == groupId);
                        if (assigned == null)
                        {
                            assigned = new AssignedRights
                            {
                                UserId = userId,
                                GroupId = groupId,
                                UserDisplayName = userId != 0 ? ConvertValue<string>(reader, "UDESCRIPTION", "") : null,
                                GroupDisplayName = groupId != 0 ? ConvertValue<string>(reader, "GROUP_NAME", "") : null,
                            };
                            acl.AssignedRights.Add(assigned);
                        }

                        string synonym = ConvertValue<string>(reader, "RIGHT_SYNONYM", "");
                        int objectTypeId = ConvertValue<int>(reader, "OBJECTTYPE_ID", 0);
                        AddRightBySynonym(assigned, synonym, objectTypeId == FolderObjectId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The assigned rights of one ACL (empty when it has none or does not exist); without the
        /// folder rights when excludeFolderRights is set.
        /// </summary>
        public List<AssignedRights> GetAclInfo(int aclId, bool excludeFolderRights = false, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            AccessControlList acl = GetAccessControlList(aclId, null, null).FirstOrDefault();
            List<AssignedRights> rights = acl?.AssignedRights ?? new List<AssignedRights>();
            if (excludeFolderRights)
            {
                foreach (AssignedRights right in rights)
                {
                    right.FolderRights = new HashSet<FolderRights>();
                }
            }
            return rights;
        }

        /// <summary>
        /// Re-evaluates the document ACLs below an item after its security changed (attribute model
        /// unchanged), in batches (see ReevaluateDocumentsInBatches).
        /// </summary>
        public void RepositoryReevaluateSecurity(ItemURI itemUri, NorneniaDBConnection connection)
        {
            ReevaluateDocumentsInBatches(itemUri, false, connection);
        }

        /// <summary>A new list holding copies of the entries, so the copy can be changed without touching the original.</summary>
        private static List<AssignedRights> CopyAssignedRightsList(List<AssignedRights> rights)
        {
            var copy = new List<AssignedRights>();
            if (rights == null)
            {
                return copy;
            }
            foreach (AssignedRights right in rights)
            {
                copy.Add(new AssignedRights
                {
                    UserId = right.UserId,
                    GroupId = right.GroupId,
                    UserDisplayName = right.UserDisplayName,
                    GroupDisplayName = right.GroupDisplayName,
                    FolderRights = right.FolderRights == null ? null : new HashSet<FolderRights>(right.FolderRights),
                    DocumentRights = right.DocumentRights == null ? null : new HashSet<DocumentRights>(right.DocumentRights),
                });
            }
            return copy;
        }

        private static void AddRightBySynonym(AssignedRights assigned, string synonym, bool isFolderRight)
        {
            if (string.IsNullOrEmpty(synonym))
            {
                return;
            }
            if (isFolderRight)
            {
                FolderRights folderRight;
                if (Enum.TryParse(synonym, true, out folderRight))
                {
                    assigned.FolderRights.Add(folderRight);
                }
            }
            else
            {
                DocumentRights documentRight;
                if (Enum.TryParse(synonym, true, out documentRight))
                {
                    assigned.DocumentRights.Add(documentRight);
                }
            }
        }
    }
}
