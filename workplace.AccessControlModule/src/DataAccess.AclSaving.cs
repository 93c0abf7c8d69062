/*
 * Saves access control lists and their group rights inside a transaction the caller supplies, and
 * reads and writes rule permission rows. SaveAcl looks the ACL up first by its module internal id
 * and then by name. It then either refuses the save or hands off to AddACL or UpdateACL. Both
 * write the ACL row and then call AddObjACLMembers, which writes one rights row per group member
 * and right and finally stamps the ACL's last-modified fields. Every step of that path shares the
 * connection and transaction passed in, and nothing here commits, so commit or rollback stays with
 * the caller. GetRuleRights reads rule permissions over its own connection, while the two rule
 * command helpers write single records within a supplied transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using workplace.AccessControlCommon;
using wpcommon;
using log4net;

namespace workplace.AccessControlModule
{
    public partial class DataAccess
    {
        /// <summary>
        /// Writes the rights of each group member of the ACL, one row per member and right, and
        /// skips members whose GroupID is 0. If a row already exists for the same ACL, group and
        /// module right, only its allowed flag is updated. Otherwise a new row is inserted and its
        /// generated key is stored back on the UserRight. The ACL's last-modified stamp is set
        /// afterwards even when nothing was written, and the return value is always 0.
        /// </summary>
        private int AddObjACLMembers(NorneniaUser currentUser, DBConnectionLogger con, IDbTransaction trans, string aclsSchema, ACL acl)
        {
            // One insert command is reused for every new row, and its parameters are overwritten
            // on each pass, so each value it needs must be set before each Execute.
            using (NorneniaDBCommandBuilder.Insert cmdInsertAclMember = CmdInsertObjectModuleRights(con, trans))
            {
                using (DBCommandBuilderLogger.Update cmdUpdateAclMember = con.CreateUpdateLogger(trans, string.Format(Resources._dbaccess__acl_members___0, aclsSchema)))
                {
                    // The ACL id is the same for every row, so it is set once before the loops.
                    // aclId must already hold the ACL's key, which AddACL ensures by reading the
                    // generated id first.
                    cmdInsertAclMember.SetParamValue(Resources._acl_id, acl.aclId);
                    foreach (AclMember am in acl.Members)
                    {
                        foreach (UserRight ur in am.Rights)
                        {
                            if (am.GroupID != 0)
                            {
                                // Translates the right's internal id into the module right key,
                                // which then finds any existing row for this ACL and group. An
                                // objectRightID of 0 means no row was found.
                                var moduleRightID = GetModuleRightsIdByInternalId(con, trans, aclsSchema, ur.InternalID);
                                var objectRightID = GetObjectRightsByACLIdOrGroupId(con, trans, aclsSchema, acl.aclId, am.GroupID, moduleRightID);

                                if (objectRightID == 0)
                                {
                                    cmdInsertAclMember.SetParamValue(Resources._group_id, am.GroupID);
                                    // Rows written here belong to a group, so the user column is
                                    // set to NULL.
                                    cmdInsertAclMember.SetParamValue(Resources._user_id, DBNull.Value);
                                    cmdInsertAclMember.SetParamValue(Resources._allowed, ur.Allowed);
                                    cmdInsertAclMember.SetParamValue(Resources._mod_rights_id, moduleRightID);

                                    var returnValue = cmdInsertAclMember.Execute();
                                    // The generated key is written back so the caller's ACL object
                                    // reflects the new row. For example, an insert that generates
                                    // key 57 leaves ur.ObjectRightID at 57.
                                    int autoKeyValue = Convert.ToInt32(cmdInsertAclMember.AutoKeyValue);
                                    ur.ObjectRightID = autoKeyValue;
                                }
                                else 
                                {
                                    // A separate update command is created on every pass through
                                    // this branch, so each one carries only its own set and
                                    // condition entries.
                                    using (DBCommandBuilderLogger.Update cmdUpdateAclRight = con.CreateUpdateLogger(trans, string.Format(Resources._dbaccess__acl_members___0, aclsSchema)))
                                    {
                                        cmdUpdateAclRight.AddSet(Resources._allowed, DbType.Int32, ur.Allowed);
                                        // The row is matched by the key found above, so its group
                                        // and module right stay as they were.
                                        cmdUpdateAclRight.AddConditionEqual(Resources._rule_acl_rights, DbType.Int32, objectRightID);
                                        cmdUpdateAclRight.Execute();
                                    }
                                }  

                            }
                        }
                    }
                }
            }
            // Runs after the loops and in the same transaction, so the stamp is rolled back
            // together with the rights if the caller aborts.
            UpdateACLLastModified(currentUser, con, trans, acl.aclId);
            return 0;
        }

        /// <summary>
        /// Inserts a new ACL row from the ACL's fields, with the created and last-modified columns
        /// set to the current user and UTC time, then writes the members. The object type
        /// description is resolved to its id and the ACL type to its string form before the insert.
        /// Returns the insert command's result, not the members' outcome.
        /// </summary>
        private int AddACL(NorneniaUser currentUser, DBConnectionLogger con, IDbTransaction trans, string aclsSchema, ACL acl)
        {
            int result = 0;

            Dictionary<string, object> newAclCols = new Dictionary<string, object>();
            newAclCols.Add(Resources._acl_name, acl.aclName);
            newAclCols.Add(Resources._acl_description, acl.aclDescription);
            newAclCols.Add(Resources._acl_object_type, GetObjectTypeIDByDesc(con, trans, acl.objTypeOrModuleDescription));
            newAclCols.Add(Resources._acl_type, ACL.GetStringAclType(acl.aclType));
            newAclCols.Add(Resources._is_autogenerated, acl.isAutogenerated);
            newAclCols.Add(Resources._use_for_sharing, acl.useForSharing);
            newAclCols.Add(Resources._is_private, acl.isPrivate);
            newAclCols.Add(Resources._created_by, currentUser.Id.Value);
            newAclCols.Add(Resources._created_at, DateTime.UtcNow);
            newAclCols.Add(Resources._last_modified_by, currentUser.Id.Value);
            newAclCols.Add(Resources._last_modified_at, DateTime.UtcNow);
            newAclCols.Add(Resources._mod_internal_id, acl.InternalID);
            newAclCols.Add(Resources._mod_component_id, acl.ComponentID);
            newAclCols.Add(Resources._predefinied, acl.predefined);
            newAclCols.Add(Resources._tenant_id, acl.tenantId);

            using (DBCommandBuilderLogger.Insert cmdInsertAcl = con.CreateInsertLogger(trans, string.Format(Resources._dbaccess__groups___0, aclsSchema), newAclCols))
            {
                // Registers acl_id as the generated key so its value can be read back after
                // Execute.
                cmdInsertAcl.SetAutoKeyParameter(Resources._acl_id, DbType.Int32, 0);

                result = cmdInsertAcl.Execute();

                // Falls back to 0 if no key comes back. The id must be set before
                // AddObjACLMembers, which uses it for every rights row.
                acl.aclId = ConvertValue<int>(cmdInsertAcl.AutoKeyValue, 0);
                AddObjACLMembers(currentUser, con, trans, aclsSchema, acl);
            }
            return result;
        }

        /// <summary>
        /// Sets the last-modified UTC time and user on the row matching aclId. It accepts any
        /// connection: a DBConnectionLogger gets the logging update builder, and any other
        /// connection gets the plain one through the ?? fallback. Unlike the other writes here, the
        /// table name comes from norneniaAclref rather than from a schema-formatted resource.
        /// </summary>
        public void UpdateACLLastModified(NorneniaUser currentUser, NorneniaDBConnection con, IDbTransaction trans, int aclId)
        {
            DBConnectionLogger conLogger = con as DBConnectionLogger;
            NorneniaDBCommandBuilder.Update cmdSetLastModified = conLogger?.CreateUpdateLogger(trans, norneniaAclref.TableName) ?? con.CreateUpdate(trans, norneniaAclref.TableName);
            using (cmdSetLastModified)
            {
                cmdSetLastModified.AddSet(norneniaAclref.LAST_MODIFIED_AT, DateTime.UtcNow);
                cmdSetLastModified.AddSet(norneniaAclref.LAST_MODIFIED_BY, currentUser.Id.Value);
                cmdSetLastModified.AddConditionEqual(norneniaAclref.ACL_ID.Name, norneniaAclref.ACL_ID.DataType, aclId);
                cmdSetLastModified.Execute();
            }
        }
        
        /// <summary>
        /// Overwrites the row whose acl_id equals acl.aclId with the ACL's current fields.
        /// created_by and created_at are left out, so they keep their first values. Members are
        /// then written through AddObjACLMembers, whose result is ignored, and the update command's
        /// result is returned.
        /// </summary>
        private int UpdateACL(NorneniaUser currentUser, DBConnectionLogger con, IDbTransaction trans, string aclsSchema, ACL acl)
        {
            var result = 0;
            Dictionary<string, object> updateAclCols = new Dictionary<string, object>();
            updateAclCols.Add(Resources._acl_name, acl.aclName);
            updateAclCols.Add(Resources._acl_description, acl.aclDescription);
            updateAclCols.Add(Resources._acl_object_type, GetObjectTypeIDByDesc(con, trans, acl.objTypeOrModuleDescription));
            updateAclCols.Add(Resources._acl_type, ACL.GetStringAclType(acl.aclType));
            updateAclCols.Add(Resources._is_autogenerated, acl.isAutogenerated);
            updateAclCols.Add(Resources._use_for_sharing, acl.useForSharing);
            updateAclCols.Add(Resources._is_private, acl.isPrivate);
            updateAclCols.Add(Resources._last_modified_by, currentUser.Id.Value);
            updateAclCols.Add(Resources._last_modified_at, DateTime.UtcNow);
            updateAclCols.Add(Resources._mod_internal_id, acl.InternalID);
            updateAclCols.Add(Resources._mod_component_id, acl.ComponentID);
            updateAclCols.Add(Resources._predefinied, acl.predefined);
            updateAclCols.Add(Resources._tenant_id, acl.tenantId);
            
            Dictionary<string, object> updateWhere = new Dictionary<string, object>();
            updateWhere.Add(Resources._acl_id, acl.aclId);
            using (DBCommandBuilderLogger.Update cmdUpdateAcl = con.CreateUpdateLogger(trans, string.Format(Resources._dbaccess__groups___0, aclsSchema), updateAclCols, updateWhere))
            {
                result = cmdUpdateAcl.Execute();
            }
            var ret = AddObjACLMembers(currentUser, con, trans, aclsSchema, acl);
            return result;
        }       

        /// <summary>
        /// Inserts or updates the ACL depending on what already exists, or throws when another ACL
        /// holds the name. With no row for the internal id and none for the name, AddACL runs. With
        /// no row for the internal id but one for the name, the save throws. A row for the internal
        /// id with key 42 sets aclId to 42 and leads on to the update checks below.
        /// </summary>
        internal void SaveAcl(NorneniaUser currentUser, DBConnectionLogger con, IDbTransaction trans, string aclsSchema, ACL acl)
        {
            int total = 0;

            // The scalar found by module internal id is taken as the existing ACL's key. Both null
            // (no row) and 0 count as not found.
            object aclIdValue = con.ExecuteScalar(trans, string.Format(Resources._dbaccess_select_acl_object_type, aclsSchema), Resources._mod_internal_id, acl.InternalID);

            if (aclIdValue != null)
            {
                total = Convert.ToInt32(aclIdValue);
            }

            if (total == 0)
            {
                int totalAcl = 0;
                // With no match by internal id, the name is checked next so a new ACL cannot take
                // the name of an existing one.
                object objectValue = con.ExecuteScalar(trans, string.Format(Resources._dbaccess_select_acl_object_type, aclsSchema), "gro_group_name", acl.aclName);

                if (objectValue != null)
                {
                    totalAcl = Convert.ToInt32(objectValue);
                }


                if (totalAcl == 0)
                {
                    int result = 0;
                    result = AddACL(currentUser, con, trans, aclsSchema, acl);
                }
                else
                {
                    throw new Exception(string.Format(Resources._exceptions_acl_Already_exist_in_the_system, acl.aclName));
                }
            }
            else
            {
                // The key found by internal id becomes the ACL's id, so UpdateACL targets that row
                // whatever aclId held before.
                acl.aclId = total;
                int totalModIntId = 0;
                string modIntIdVal = string.Empty;

                // Only the first row found for the ACL's name is read, because the break ends the
                // loop after it. NULL columns become 0 and an empty string.
                using (IDataReader r = con.ExecuteSelect(trans, string.Format(Resources._dbaccess_ObjectType, aclsSchema), Resources._acl_name, acl.aclName))
                {
                    while (r.Read())
                    {
                        totalModIntId = r.IsDBNull(r.GetOrdinal("gro_group_id")) ? 0 : Convert.ToInt32(r["gro_group_id"]);
                        modIntIdVal = r.IsDBNull(r.GetOrdinal("gro_module_int_id")) ? "" : Convert.ToString(r["gro_module_int_id"]);
                        break;
                    }
                }

                // A group id of 0 from the name lookup lets the update go ahead. When a row does
                // come back, the save is refused if its module internal id differs from this
                // ACL's. If it matches, the update goes ahead.
                if (totalModIntId == 0)
                {
                    UpdateACL(currentUser, con, trans, aclsSchema, acl);
                }
                else
                {
                    if (acl.InternalID != modIntIdVal)
                    {
                        throw new Exception(string.Format(Resources._exceptions_acl_Already_exist_in_the_system, acl.aclName));
                    }
                    UpdateACL(currentUser, con, trans, aclsSchema, acl);
                }
            }
        }


        /// <summary>
        /// Turns each remaining row of the reader into a RulePermission. Column ordinals are
        /// resolved once before reading, so a missing column fails before any row is processed.
        /// NULL values take the defaults passed to ConvertValue: 0 for ids and an empty string for
        /// text. A record the list already Contains, judged by RulePermission's equality, is
        /// skipped. The reader is not disposed here, so the caller owns it.
        /// </summary>
        internal RulePermissionList GetRulesPermissions(IDataReader r)
        {
            var retValue = new RulePermissionList();

            RulePermission record = null;

            var rule_table_id = r.GetOrdinal("rule_table_id");
            var rule_parent_id = r.GetOrdinal("rule_parent_id");
            var tpc_table_id = r.GetOrdinal("tpc_table_id");
            var tpc_owner = r.GetOrdinal("tpc_owner");
            var tpc_name = r.GetOrdinal("tpc_name");
            var tac_table_name = r.GetOrdinal("tac_table_name");
            var rule_class_hierarchy = r.GetOrdinal("rule_class_hierarchy");
            var rule_column_nm = r.GetOrdinal("rule_column_nm");
            var rule_column_val = r.GetOrdinal("rule_column_val");
            var rule_acl_id = r.GetOrdinal("rule_acl_id");

            while (r.Read())
            {
                record = new RulePermission();

                record.ID = ConvertValue(r, rule_table_id, 0);
                record.ParentID = ConvertValue(r, rule_parent_id, 0);
                record.TableID = ConvertValue(r, tpc_table_id, 0);
                record.Owner = ConvertValue(r, tpc_owner, "");
                record.TableName = ConvertValue(r, tpc_name, "");
                record.PermTableName = ConvertValue(r, tac_table_name, "");                
                record.ClassHierarchy = ConvertValue(r, rule_class_hierarchy, 0);

                record.ColumnName = ConvertValue(r, rule_column_nm, "");
                record.ColumnValue = ConvertValue(r, rule_column_val, "");
                record.AclID = ConvertValue(r, rule_acl_id, 0);

                if (!retValue.Contains(record))
                {
                    retValue.Add(record);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Loads rule permissions with a connection and schema taken from the configuration,
        /// without a transaction. The reader and the connection are both disposed before the list
        /// is returned.
        /// </summary>
        internal RulePermissionList GetRuleRights()
        {
            RulePermissionList perms = new RulePermissionList();

            using (NorneniaDBConnection norneniaCon = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDataReader r = norneniaCon.ExecuteSelect(null, string.Format(Resources._select_rule_rights_management_schema_0, ConfigurationFileManager.NorneniaDbSchema)))
                {
                    perms = GetRulesPermissions(r);
                }
            }

            return perms;
        }        
       
        /// <summary>
        /// Inserts one rule permission and writes the generated key back to record.ID. A null or
        /// empty column name or value, and a ParentID or AclID of 0, are stored as NULL, so a rule
        /// with ParentID 0 gets a NULL parent. The column name is sent as a non-Unicode string and
        /// the value as Unicode.
        /// </summary>
        private int Cmd_Insert_RULE_PERM(DBConnectionLogger con, IDbTransaction trans, string schemaName, RulePermission record)
        {
            int result = 0;

            using (DBCommandBuilderLogger.Insert cmdInsert = con.CreateInsertLogger(trans, string.Format(Resources._nornenia_rule_rights_management_0, schemaName)))
            {
                cmdInsert.AddValue(Resources._rule_table_id, DbType.Int32, record.TableID);
                cmdInsert.AddValue(Resources._rule_column_nm, DbType.AnsiString, (!string.IsNullOrEmpty(record.ColumnName) ? (object)record.ColumnName : DBNull.Value));
                cmdInsert.AddValue(Resources._rule_column_val, DbType.String, (!string.IsNullOrEmpty(record.ColumnValue) ? (object)record.ColumnValue : DBNull.Value));
                cmdInsert.AddValue(Resources._rule_parent_id, DbType.Int32, (record.ParentID == 0 ? DBNull.Value : (object)record.ParentID));
                cmdInsert.AddValue(Resources._rule_acl_id, DbType.Int32, (record.AclID == 0 ? DBNull.Value : (object)record.AclID));

                cmdInsert.SetAutoKeyParameter(Resources._rule_table_id, DbType.Int32, 0);

                result = cmdInsert.Execute();
                int autoKeyValue = Convert.ToInt32(cmdInsert.AutoKeyValue);
                record.ID = autoKeyValue;
            }

            return result;
        }        

        /// <summary>
        /// Changes only the ACL assignment of the rule row whose rule_table_id equals record.ID.
        /// Unlike the insert, an AclID of 0 is written as 0 rather than NULL. Returns the update
        /// command's result.
        /// </summary>
        private int Cmd_Update_RULE_PERM(DBConnectionLogger con, IDbTransaction trans, string schemaName, RulePermission record)
        {
            int result = 0;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(Resources._rule_acl_id, record.AclID);

            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(Resources._rule_table_id, record.ID);

            using (DBCommandBuilderLogger.Update cmdUpdate = con.CreateUpdateLogger(trans, string.Format(Resources._nornenia_rule_rights_management_0, schemaName), parameters, conditions))
            {
                result = cmdUpdate.Execute();
            }

            return result;
        }
    }
}
