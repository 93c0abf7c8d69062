namespace workplace.AccessControlModule
{
    using System;
    using System.Data;
    using Nornenia.API;
    using workplace.AccessControlCommon;
    using static Nornenia.DB.DBAccess;

    /// <summary>
    /// ACL members of DataAccess under the names AccessControlModule calls; each stands for the member
    /// of DataAccess.5/6.cs that does the same thing.
    /// </summary>
    public partial class DataAccess
    {
        /// <summary>All ACLs (see GetAllAcls).</summary>
        internal ACLList GetACLList()
        {
            return GetAllAcls();
        }

        /// <summary>One ACL by id (see GetAcl).</summary>
        internal ACL GetAclbyID(int aclId)
        {
            return GetAcl(aclId);
        }

        /// <summary>Imports an ACL from the loader: inserts or updates it with its members (see SaveAcl).</summary>
        internal void ImportACL(NorneniaUser currentUser, DBConnectionLogger con, IDbTransaction trans, string aclsSchema, ACL acl)
        {
            SaveAcl(currentUser, con, trans, aclsSchema, acl);
        }

        /// <summary>All rule permissions (see GetRuleRights).</summary>
        internal RulePermissionList GetRulePermissionList()
        {
            return GetRuleRights();
        }

        /// <summary>
        /// The id of the right whose synonym (its internal name) is internalId, from the right table;
        /// 0 when there is none.
        /// </summary>
        private int GetModuleRightsIdByInternalId(DBConnectionLogger con, IDbTransaction trans, string aclsSchema, string internalId)
        {
            using (NorneniaDBCommand cmd = ((NorneniaDBConnection)con).CreateCommand(trans))
            {
                cmd.CommandText = string.Format("select RIGHT_ID from {0} where RIGHT_SYNONYM = {1}",
                    nornenia_rightref.TableName,
                    cmd.AddParameterIn("@RightSynonym", DbType.String, internalId ?? string.Empty));
                return ConvertValue<int>(cmd.ExecuteScalar(), 0);
            }
        }

        /// <summary>
        /// The id of the rights row granting right moduleRightId of ACL aclId to group groupId; 0 when
        /// there is none.
        /// </summary>
        private int GetObjectRightsByACLIdOrGroupId(DBConnectionLogger con, IDbTransaction trans, string aclsSchema, int aclId, int groupId, int moduleRightId)
        {
            using (NorneniaDBCommand cmd = ((NorneniaDBConnection)con).CreateCommand(trans))
            {
                cmd.CommandText = string.Format("select OBJECTRIGHT_ID from {0} where ACL_ID = {1} and GROUP_ID = {2} and RIGHT_ID = {3}",
                    nornenia_object_module_rights.TableName,
                    cmd.AddParameterIn("@AclId", DbType.Int32, aclId),
                    cmd.AddParameterIn("@GroupId", DbType.Int32, groupId),
                    cmd.AddParameterIn("@RightId", DbType.Int32, moduleRightId));
                return ConvertValue<int>(cmd.ExecuteScalar(), 0);
            }
        }
    }
}
