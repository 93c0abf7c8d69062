/*
 * Reads and deletes rows for the access control module through Nornenia database connections, and
 * turns joined ACL and right-reference rows into ACL objects. GetAllAcls and GetAcl run a left
 * outer join of wflacl with wflaclrightref and hand the reader to ReadAcls. ReadAcls walks the
 * rows in order and groups consecutive rows into one ACL per id and one member per user or group.
 * The container, custom-action order and object type helpers work on the caller's connection and
 * transaction. The delete and ACL-loading methods open a connection of their own from
 * ConfigurationFileManager. Most single-value lookups return 0 when the query yields no value.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Nornenia.API;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using log4net;
using wpcommon;
using inPoint.Common;
using workplace.AccessControlCommon;

namespace workplace.AccessControlModule
{
    public partial class DataAccess
    {
        /// <summary>
        /// Select container objects by class id
        /// </summary>
        /// <param name="classId">Parent class id</param>
        /// <param name="objectId">Parent object id</param>
        /// <param name="tableName">Container class table name</param>
        /// <param name="containerClassId">Container class id</param>
        /// <param name="con">Database connection</param>
        /// <param name="trans">Database transaction</param>
        /// <returns>Container object had to be returned by CLASSID parameter</returns>
        private int GetContainerObjectId(NorneniaDBConnection con, IDbTransaction trans, string tableName, int objectId, int classId, int containerClassId)
        {
            // The three values are keyed by constants from c573364c4b7b8f91a66750110bff8f027. The
            // same constants appear in the WHERE clause below as parameter names, and for the
            // object id and container class id also as column names.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.c932e1c8185b8124b216c7b0e950ca20e, objectId);
            parameters.Add(workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.c3763d73077576fa7416a5b4a38fc9b71, classId);

            // Only the selected column and the class id column are literal names. tableName is
            // inserted into the text as given, so the caller decides which container table is
            // read.
            string objectIdColumn = "OBJECTID";
            string classIdColumn = "CLASSID";


            parameters.Add(workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.c03903db04a34bd26694b203d129464b6, containerClassId);
            // With the placeholders filled, the text reads SELECT OBJECTID FROM <tableName> WHERE
            // CLASSID = @<class key> AND <object key> = @<object key> AND <container key> =
            // @<container key>, so all three filters must match.
            string sql = string.Format("SELECT {0} FROM {1} WHERE {2} = @{3} AND {4} = @{5} AND {6}=@{7}", objectIdColumn, tableName, classIdColumn, workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.c3763d73077576fa7416a5b4a38fc9b71, workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.c932e1c8185b8124b216c7b0e950ca20e, workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.c932e1c8185b8124b216c7b0e950ca20e, workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.c03903db04a34bd26694b203d129464b6, workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.c03903db04a34bd26694b203d129464b6);

            int result = 0;

            using (NorneniaDBCommand command = NorneniaDBCommandBuilder.SelectCommand(con, trans, sql, parameters))
            {
                object value = command.ExecuteScalar();


                // A null scalar means no matching value and leaves result at 0, so callers cannot
                // tell a missing container from an object id of 0.
                if (value != null)
                {
                    result = Convert.ToInt32(value);
                }
            }
            return result;
        }

        /// <summary>
        /// Select container reference
        /// </summary>
        /// <param name="tableName">Container class table name</param>
        /// <param name="referenceField">Container Reference field</param>
        /// <param name="con">Database connection</param>
        /// <param name="trans">Database transaction</param>
        /// <returns>Container reference</returns>
        private int GetContainerReference(NorneniaDBConnection con, IDbTransaction trans, string tableName, string referenceField)
        {
            // No WHERE clause is applied, so the value comes from whichever row the scalar read
            // yields and the table's other rows are not consulted.
            string sql = string.Format("SELECT {1} FROM {0}", tableName, referenceField);
            // On Oracle the query is limited to at most one row with ROWNUM; other databases get
            // the unrestricted select.
            if (con.IsOracle)
                sql = string.Format("SELECT {1} FROM {0} WHERE ROWNUM <=1", tableName, referenceField);

            // As in GetContainerObjectId, a null result yields 0 instead of a reference.
            object value = con.ExecuteScalar(trans, sql);
            if (value != null)
            {
                return Convert.ToInt32(value);
            }
            return 0;
        }

        /// <summary>
        /// Works in two steps inside the caller's transaction: a scalar query from one resource
        /// template, then a non-query from a second template, run only if the scalar is a number
        /// above 0. Returns the rows affected by the second statement, or 0 when it is skipped.
        /// </summary>
        internal int UpdateCustomActionOrder(CustomAction customAction, NorneniaDBConnection con, IDbTransaction trans)
        {
            int result = 0;
            // The values are formatted into the SQL text rather than bound as parameters. Both
            // templates get the same five values in the same order (schema, page as an integer,
            // button order, tenant id, action id), so each placeholder index must match this
            // order.
            object value = con.ExecuteScalar(
                trans,
                string.Format(Resources.c4573d2e375ed13523ac7a87cd3c966cb,
                ConfigurationFileManager.NorneniaDbSchema,
                Convert.ToInt32(customAction.Page),
                customAction.TbButtonOrder,
                customAction.TenantId,
                customAction.Id));

            if (value != null)
            {
                int count = Convert.ToInt32(value);
                // For example, a scalar of 1 runs the second statement, and that statement's
                // affected-row count is returned, not the 1.
                if (count > 0)
                {
                    result = con.ExecuteNonQuery(
                        trans,
                        string.Format(Resources.c29ca07942befbfede8e7d44c660fcf63,
                          ConfigurationFileManager.NorneniaDbSchema,
                          Convert.ToInt32(customAction.Page),
                          customAction.TbButtonOrder,
                          customAction.TenantId,
                          customAction.Id));
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes one custom action matched by its id and tenant id on a connection of its own and
        /// returns the number of rows removed; 0 means no row matched that pair.
        /// </summary>
        internal int DeleteCustomAction(CustomAction customAction)
        {
            int result = 0;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("ID", customAction.Id);
            parameters.Add("TENANTID", customAction.TenantId);

            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
            {
                // The statement text is a resource template filled only with the schema; the ID
                // and TENANTID values are handed over separately in parameters.
                using (NorneniaDBCommandBuilder.Delete deleteCommand = con.CreateDelete(null,
                        string.Format(Resources.cbb269c6f365d1cc79c73a9d018a87ab9, ConfigurationFileManager.NorneniaDbSchema),
                        parameters))
                {
                    result = deleteCommand.Execute();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes entries whose two key columns equal key and objectId, both compared as
        /// AnsiString, on a connection of its own, and returns the number of rows deleted.
        /// </summary>
        internal int DeleteEntries(string key, string objectId, bool includeCheckedOut)
        {
            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
                using(NorneniaDBCommandBuilder.Delete deleteCommand = con.CreateDelete(
                    null,
                    SchemaPrefix + Resources.c7bafcaff0c95d275b1066380b2e63332))
                {
                    deleteCommand.AddConditionEqual(workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.cf76504155aba53617cf247b1f104c06d, DbType.AnsiString, key);
                    deleteCommand.AddConditionEqual(workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.c95c28ed867fa45c544b4875637f2a063, DbType.AnsiString, objectId);

                    // With includeCheckedOut false, rows whose ischeckout is not 0 survive the
                    // delete; with true, matching rows are removed regardless of that flag.
                    if (!includeCheckedOut)
                        deleteCommand.AddConditionString("ischeckout=0");
                    return deleteCommand.Execute();
                }
        }

        /// <summary>
        /// Uses the same table and key condition as DeleteEntries, but scopes the delete by
        /// TENANTID instead of object id and adds no check-out filter, so checked-out rows of that
        /// tenant are removed as well.
        /// </summary>
        internal int DeleteEntriesByTenant(string key, int tenantId)
        {
            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
            using (NorneniaDBCommandBuilder.Delete deleteCommand = con.CreateDelete(
                null,
                SchemaPrefix + Resources.c7bafcaff0c95d275b1066380b2e63332))
            {
                deleteCommand.AddConditionEqual(workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027.cf76504155aba53617cf247b1f104c06d, DbType.AnsiString, key);
                deleteCommand.AddConditionEqual("TENANTID", DbType.Int32, tenantId);
                return deleteCommand.Execute();
            }
        }

        /// <summary>
        /// Return a list of acl filled with rights (user and group)
        /// </summary>
        internal ACLList GetAllAcls()
        {
            ACLList result = new ACLList();
            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
            {
                // ReadAcls groups rows only while they arrive together, so this ORDER BY is
                // required: it sorts on acl.id, then on the two rref columns that ReadAcls reads
                // as user id and group id. Without it one ACL or member could be split into
                // several. The left outer join keeps an ACL with no rights as a single row whose
                // rref columns are null.
                using (IDataReader reader = con.ExecuteSelect(null,
                    string.Format(
    "SELECT acl.*, rref.* FROM {0}wflacl acl left outer join wflaclrightref rref on acl.id = rref.wflaclid ORDER BY acl.id, rref.{1}, rref.{2}",
    ConfigurationFileManager.NorneniaDbSchema, c06d203d4fe47c029e09a55f7189167f6.c79ab03df286d2064b02707e11ef094c0, c06d203d4fe47c029e09a55f7189167f6.cc1e600f825a3826a09f7ddf888971384)))
                {
                    result = ReadAcls(reader);
                }
            }
            return result;
        }

        /// <summary>
        /// Loads one ACL by id with the same join as GetAllAcls, passing the id column name and
        /// aclId to ExecuteSelect alongside the query text.
        /// </summary>
        internal ACL GetAcl(int aclId)
        {
            ACLList result = new ACLList();
            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDataReader reader = con.ExecuteSelect(
                    null,
                    string.Format("SELECT acl.*, rref.* FROM {0}wflacl acl left outer join wflaclrightref rref on acl.id = rref.wflaclid ", ConfigurationFileManager.NorneniaDbSchema),
                    c06d203d4fe47c029e09a55f7189167f6.cbff30c66b2f20ed025d7e4a437cd4b58, aclId))
                {
                    result = ReadAcls(reader);
                }
            }

            // Returns null when no ACL was read, and also when the rows produced more than one
            // ACL.
            if (result.Count == 1)
                return result[0];

            return null;
        }

        /// <summary>
        /// A row whose ACL id differs from the previous row starts a new ACL. Within an ACL, a
        /// change of user id or group id starts a new member, and each row naming a user or group
        /// adds its right to the current member. Rows of one ACL, and of one member inside it, must
        /// be adjacent. An empty reader gives an empty list.
        /// </summary>
        internal ACLList ReadAcls(IDataReader reader)
        {
            int currentAclId = 0;
            int lastAclId = 0;

            // These trackers detect member changes and are reset to 0 at each new ACL, so a member
            // of the previous ACL never carries over.
            int lastUserId = 0;
            int userId = 0;
            int groupId = 0;
            int lastGroupId = 0;

            ACLList result = new ACLList();

            ACL acl = null;
            
            AclMember member = null;
            while (reader.Read())
            {
                currentAclId = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.cbff30c66b2f20ed025d7e4a437cd4b58)) ? 0 : Convert.ToInt32(reader[c06d203d4fe47c029e09a55f7189167f6.cbff30c66b2f20ed025d7e4a437cd4b58]);

                if (currentAclId != lastAclId)
                {
                    // The finished ACL is added to the list before its pending member is attached;
                    // the list holds that same ACL object, so the member still ends up in it.
                    if (acl != null)
                    {
                        result.Add(acl);
                        if (member != null)
                        {
                            acl.Members.Add(member);
                            member = null;
                        }
                    }

                    // Header fields come only from the first row of each ACL; later rows of the
                    // same ACL supply only rights and member ids.
                    acl = new ACL();
                    acl.aclId = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.cbff30c66b2f20ed025d7e4a437cd4b58)) ? 0 : Convert.ToInt32(reader[c06d203d4fe47c029e09a55f7189167f6.cbff30c66b2f20ed025d7e4a437cd4b58]);
                    acl.aclName = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.c10da41a5b6029fccd8280bdef4d5cbfa)) ? string.Empty : Convert.ToString(reader[c06d203d4fe47c029e09a55f7189167f6.c10da41a5b6029fccd8280bdef4d5cbfa]);
                    acl.aclDescription = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.ce3ff2e75862a3ccaf4385a9b177f3c6c)) ? string.Empty : Convert.ToString(reader[c06d203d4fe47c029e09a55f7189167f6.ce3ff2e75862a3ccaf4385a9b177f3c6c]);
                    acl.aclType = ACL.GetAclTypeFromString(Convert.ToString(reader[c06d203d4fe47c029e09a55f7189167f6.c81407fcf79b73e1165fe929f7596c9af]));
                    acl.isAutogenerated = Convert.ToBoolean(reader[c06d203d4fe47c029e09a55f7189167f6.c3ee7cffa5461e43c19f94ec5d59b9609]);
                    // The value comes from the second column only when the first column is null.
                    acl.objTypeOrModuleId = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.cc471d9831c3af732b880ce8b334d9ea7)) ? Convert.ToInt32(reader[c06d203d4fe47c029e09a55f7189167f6.c81acc84660c225ccdd7a779ab1cf64e9]) : Convert.ToInt32(reader[c06d203d4fe47c029e09a55f7189167f6.cc471d9831c3af732b880ce8b334d9ea7]);
                    // When its own column is null, the description falls back to the same column
                    // that aclType was parsed from.
                    acl.objTypeOrModuleDescription = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.c16377c3b0fba74a7098fc11696315112)) ? Convert.ToString(reader[c06d203d4fe47c029e09a55f7189167f6.c81407fcf79b73e1165fe929f7596c9af]) : Convert.ToString(reader[c06d203d4fe47c029e09a55f7189167f6.c16377c3b0fba74a7098fc11696315112]);
                    acl.isPrivate = Convert.ToBoolean(reader[c06d203d4fe47c029e09a55f7189167f6.cc43829be3a710ec2da7034ea03d7763d]);
                    // A missing creator or last modifier defaults to 1, not 0.
                    acl.createdBy = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.cf46fbef4c789941b27c0a24b4be144af)) ? 1 : Convert.ToInt32(reader[c06d203d4fe47c029e09a55f7189167f6.cf46fbef4c789941b27c0a24b4be144af]);
                    acl.lastModifiedBy = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.c4038431637f4242d49215653a77e2d89)) ? 1 : Convert.ToInt32(reader[c06d203d4fe47c029e09a55f7189167f6.c4038431637f4242d49215653a77e2d89]);
                    // Null dates become DateTime.MinValue. Like real dates, they are then marked
                    // as UTC by SpecifyKind, which keeps the clock time unchanged.
                    acl.createdAt = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.c5a14d644a23dcbf977e02cad7d4cb61f)) ? DateTime.MinValue : Convert.ToDateTime(reader[c06d203d4fe47c029e09a55f7189167f6.c5a14d644a23dcbf977e02cad7d4cb61f]);
                    //We need SPecifyKind because NORNENIAServer always expects UTC dates and times. Local dates and
                    //times may collide with demo timeshift set in appsetting in NORNENIA.
                    acl.createdAt = DateTime.SpecifyKind(acl.createdAt, DateTimeKind.Utc);
                    acl.lastModifiedAt = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.c924b4eb6fe2646266e7f95f37a0b8ef9)) ? DateTime.MinValue : Convert.ToDateTime(reader[c06d203d4fe47c029e09a55f7189167f6.c924b4eb6fe2646266e7f95f37a0b8ef9]);
                    acl.lastModifiedAt = DateTime.SpecifyKind(acl.lastModifiedAt, DateTimeKind.Utc);
                    acl.predefined = Convert.ToBoolean(reader[c06d203d4fe47c029e09a55f7189167f6.c6245c57e343f23307dee17ffb34178f5]);
                    // useForSharing is false when its column is null.
                    bool useForSharing = !reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.ca3e884cf8c25dbe3022f23b9afb69fcc)) && Convert.ToBoolean(reader[c06d203d4fe47c029e09a55f7189167f6.ca3e884cf8c25dbe3022f23b9afb69fcc]);
                    acl.useForSharing = useForSharing;
                    acl.ComponentID = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.c7d0ed249c639e3438ac25c6a11804545)) ? string.Empty : Convert.ToString(reader[c06d203d4fe47c029e09a55f7189167f6.c7d0ed249c639e3438ac25c6a11804545]);
                    acl.InternalID = reader.IsDBNull(reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.c0b6ed899c19bcd7a7c9a0802f7b5297a)) ? string.Empty : Convert.ToString(reader[c06d203d4fe47c029e09a55f7189167f6.c0b6ed899c19bcd7a7c9a0802f7b5297a]);
                    acl.tenantId = reader.IsDBNull(reader.GetOrdinal(
                    c06d203d4fe47c029e09a55f7189167f6.c85e3aba5ad927832a04a1798f931bc4e)) ? 0 : Convert.ToInt32(reader[
                    c06d203d4fe47c029e09a55f7189167f6.c85e3aba5ad927832a04a1798f931bc4e]);

                    lastAclId = currentAclId;

                    // Resetting the trackers makes the first member row of the new ACL register as
                    // a change, so a fresh member is started for it.
                    lastUserId = 0;
                    userId = 0;
                    groupId = 0;
                    lastGroupId = 0;
                }
                // A right is built for every row, but it is added only when the row names a user
                // or a group. rref columns left null by the outer join give 0 and empty strings.
                UserRight right = new UserRight();
                right.Allowed = reader.IsDBNull(reader.GetOrdinal(
                    c06d203d4fe47c029e09a55f7189167f6.c3069ef746cf6acffd057ed74f831c885)) ? 0 : Convert.ToInt32(reader[
                    c06d203d4fe47c029e09a55f7189167f6.c3069ef746cf6acffd057ed74f831c885]);
                right.ObjectRightID = reader.IsDBNull(reader.GetOrdinal(
                    c06d203d4fe47c029e09a55f7189167f6.c32ef163c2212a7188f8ac1957e4f13c1)) ? 0 : Convert.ToInt32(reader[
                    c06d203d4fe47c029e09a55f7189167f6.c32ef163c2212a7188f8ac1957e4f13c1]);
                right.RightID = reader.IsDBNull(reader.GetOrdinal(
                    c06d203d4fe47c029e09a55f7189167f6.ca3eac109c9e9f7882cc110fdc753ccaa)) ? 0 : Convert.ToInt32(reader[
                    c06d203d4fe47c029e09a55f7189167f6.ca3eac109c9e9f7882cc110fdc753ccaa]);
                right.RightSynonym = reader.IsDBNull(reader.GetOrdinal(
                    c06d203d4fe47c029e09a55f7189167f6.c8f4bb4cf76b8f49cc7bfbb8d99650572)) ? string.Empty : Convert.ToString(reader[
                    c06d203d4fe47c029e09a55f7189167f6.c8f4bb4cf76b8f49cc7bfbb8d99650572]);
                right.ObjectTypeDesc = reader.IsDBNull(reader.GetOrdinal(
                    c06d203d4fe47c029e09a55f7189167f6.c16377c3b0fba74a7098fc11696315112)) ? string.Empty : Convert.ToString(reader[
                    c06d203d4fe47c029e09a55f7189167f6.c16377c3b0fba74a7098fc11696315112]);

                // lastUserId keeps the previous row's user id so a change can be detected below.
                lastUserId = userId;

                userId = reader.IsDBNull(reader.GetOrdinal(
                    c06d203d4fe47c029e09a55f7189167f6.c79ab03df286d2064b02707e11ef094c0)) ? 0 : Convert.ToInt32(reader[
                    c06d203d4fe47c029e09a55f7189167f6.c79ab03df286d2064b02707e11ef094c0]);

                // A user id of 0 marks a group row. lastUserId is forced to 0 so the user branch
                // does not fire, and the group id is read with the previous one kept in
                // lastGroupId. On user rows groupId is not reread and keeps its last value.
                if (userId == 0)
                {
                    lastUserId = userId;
                    lastGroupId = groupId;
                    groupId = reader.IsDBNull(reader.GetOrdinal(
                        c06d203d4fe47c029e09a55f7189167f6.cc1e600f825a3826a09f7ddf888971384)) ? 0 : Convert.ToInt32(reader[
                        c06d203d4fe47c029e09a55f7189167f6.cc1e600f825a3826a09f7ddf888971384]);
                }


                // Example with rows for user 3, user 3, user 4, then group 7 twice. Row 1 starts
                // member 3 and row 2 adds to it. Row 3 stores member 3 and starts member 4. Row 4
                // stores member 4 and starts group 7 in the branch below. Row 5 adds to group 7,
                // which is stored after the loop.
                if (lastUserId != userId)
                {
                    //next user begins, add the default rights of new user to aclmember vector of acl
                    if (member != null)
                    {
                        acl.Members.Add(member);
                    }
                    member = new AclMember();
                    member.UserID = userId;
                }
                if (lastGroupId != groupId)
                {
                    //next group begins, add the default rights of new group to aclmember vector of acl
                    if (member != null)
                    {
                        acl.Members.Add(member);
                    }
                    member = new AclMember();
                    member.GroupID = groupId;
                    // OwnGroup is false when its column is null.
                    member.OwnGroup = !reader.IsDBNull(
                        reader.GetOrdinal(c06d203d4fe47c029e09a55f7189167f6.cb32e640b6aac7604f1015a7523af19c5)) && Convert.ToBoolean(
                        reader[c06d203d4fe47c029e09a55f7189167f6.cb32e640b6aac7604f1015a7523af19c5]);
                }
                // A row with neither a user nor a group, such as the single row of an ACL without
                // rights, adds no right, so such an ACL ends with no members.
                if (userId != 0 || groupId != 0)
                {
                    member.Rights.Add(right);
                }
            }
            // The pending member and the last ACL are not yet stored after the last row, because
            // storing otherwise happens only when a following row differs.
            if (acl != null && member != null)
            {
                acl.Members.Add(member);
            }
            if (acl != null)
            {
                result.Add(acl);
            }

            return result;
        }

        /// <summary>
        /// Looks up an object type id on the caller's connection and transaction. It passes the
        /// description column name and desc to ExecuteScalar together with a select over
        /// nornenia_objecttyperef.TableName, converts the scalar to int, and returns 0 when the
        /// scalar is null.
        /// </summary>
        public int GetObjectTypeIDByDesc(NorneniaDBConnection con, IDbTransaction trans, string desc)
        {
            object groupObj = con.ExecuteScalar(trans,
                string.Format("select * from {0}", nornenia_objecttyperef.TableName), c06d203d4fe47c029e09a55f7189167f6.c16377c3b0fba74a7098fc11696315112, desc);
            if (groupObj != null)
            {
                return Convert.ToInt32(groupObj);
            }
            return 0;
        }

    }
}
