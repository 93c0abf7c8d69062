/*
 * Builds unexecuted NorneniaDBCommand objects for access-control work: reading taskboxes, reading
 * object and module rights from ACLs, listing and counting ACLs under several filters, and calling
 * stored procedures that change taskbox access or reset custom activities. Each method creates a
 * command on the given connection and picks SQL text or a procedure name according to the class's
 * dbType. It puts SchemaPrefix before table and procedure names, declares parameters, and returns
 * the command. Object and module rights each come in three forms: for a group, for a user, and for
 * the default ACL with id -1. The list and count methods build their WHERE text from caller
 * strings, doubling single quotes through EscapeSqlLiteral.
 */
using System;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using System.Data;

namespace workplace.AccessControlModule
{
    public partial class DataAccess
    {
        /// <summary>
        /// Builds a stored-procedure call that returns taskboxes for the integer UserId. On SQL
        /// Server it calls the plain procedure. On Oracle it calls the same-named procedure inside
        /// a package.
        /// </summary>
        public NorneniaDBCommand CmdGetOtherUsersTaskboxes(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();

            cmd.CommandType = CommandType.StoredProcedure;

            if (dbType == DatabaseType.SQLServer)
            {
                cmd.CommandText = SchemaPrefix + "get_taskboxes";
            }
            else if (dbType.IsOracle())
            {
                cmd.CommandText = SchemaPrefix + "PG_AC_TASKBOXES.get_taskboxes";
                // Only Oracle declares the cursor parameter tbxs, and it is declared ahead of
                // UserId, so the parameter list differs between the two database types.
                cmd.AddParameterCursor("tbxs");
            }

            cmd.AddParameterInType("UserId", DbType.Int32);

            return cmd;
        }

        /// <summary>
        /// Same shape as CmdGetOtherUsersTaskboxes, with the same UserId input and the same tbxs
        /// cursor on Oracle, but it calls get_assigned_usergroups.
        /// </summary>
        public NorneniaDBCommand CmdGetAssignedUserGroups2Taskboxes(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand cmd = _connection.CreateCommand();

            cmd.CommandType = CommandType.StoredProcedure;

            if (dbType == DatabaseType.SQLServer)
            {
                cmd.CommandText = SchemaPrefix + "get_assigned_usergroups";
            }
            else if (dbType.IsOracle())
            {
                cmd.CommandText = SchemaPrefix + "PG_AC_TASKBOXES.get_assigned_usergroups";
                cmd.AddParameterCursor("tbxs");
            }

            cmd.AddParameterInType("UserId", DbType.Int32);

            return cmd;
        }

        /// <summary>
        /// Selects OBJECT_ID and five rights (read, write, execute, change, delete) for one object
        /// in one ACL. It keeps only entities that have an entry row for the given group. An entity
        /// with several such entry rows for that group comes back once per row, because the query
        /// has no DISTINCT.
        /// </summary>
        public NorneniaDBCommand CmdObjectAclRights1(NorneniaDBConnection _connection)
        {
            string sAclEntityTable = SchemaPrefix + "nornenia_acl_entity";
            string sAclEntryTable = SchemaPrefix + "nornenia_acl_entry";

            string szSQL = "";
            if (dbType == DatabaseType.SQLServer)
            {
                // SQL Server form: it binds with @ placeholders and names the derived table with
                // AS OBJECTS.
                szSQL = "SELECT OBJECTS.*" +
                    " FROM (SELECT" +
                    " a.OBJECT_ID," +
                    " a.READ_RIGHT," +
                    " a.WRITE_RIGHT," +
                    " a.EXECUTE_RIGHT," +
                    " a.CHANGE_RIGHT," +
                    " a.DELETE_RIGHT" +
                    " FROM " + sAclEntityTable + " a" +
                    " JOIN " + sAclEntryTable + " b" +
                    " ON a.ENTITY_ID = b.ACL_ENTITY_ID" +
                    " WHERE a.ACL_ID = @ACL_ID" +
                    " AND a.OBJECT_ID = @OBJECT_ID" +
                    " AND b.GROUP_ID = @GROUP_ID" +
                    ") AS OBJECTS";
            }
            else if (dbType.IsOracle())
            {
                // Oracle form: it uses : placeholders and writes the derived-table alias without
                // AS, because Oracle does not accept AS before a table alias.
                szSQL = "SELECT OBJECTS.*" +
                    " FROM (SELECT" +
                    " a.OBJECT_ID," +
                    " a.READ_RIGHT," +
                    " a.WRITE_RIGHT," +
                    " a.EXECUTE_RIGHT," +
                    " a.CHANGE_RIGHT," +
                    " a.DELETE_RIGHT" +
                    " FROM " + sAclEntityTable + " a" +
                    " JOIN " + sAclEntryTable + " b" +
                    " ON a.ENTITY_ID = b.ACL_ENTITY_ID" +
                    " WHERE a.ACL_ID = :ACL_ID" +
                    " AND a.OBJECT_ID = :OBJECT_ID" +
                    " AND b.GROUP_ID = :GROUP_ID" +
                    ") OBJECTS";
            }

            NorneniaDBCommand command = _connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = szSQL;

            // Declares three inputs (object, ACL and group), typed from the rightref and
            // object_module_rights definitions.
            string szParamName = command.AddParameterIn("ObjectId", nornenia_rightref.OBJECTTYPE_ID);
            szParamName = command.AddParameterIn("AclId", nornenia_object_module_rights.ACL_ID);
            szParamName = command.AddParameterIn("GroupId", nornenia_object_module_rights.GROUP_ID);
            return command;
        }

        /// <summary>
        /// Same query as CmdObjectAclRights1, except that the entry rows are matched on USER_ID.
        /// That gives one user's own rights on the object instead of a group's.
        /// </summary>
        public NorneniaDBCommand CmdObjectAclRights2(NorneniaDBConnection _connection)
        {
            string sAclEntityTable = SchemaPrefix + "nornenia_acl_entity";
            string sAclEntryTable = SchemaPrefix + "nornenia_acl_entry";

            string szSQL = "";
            if (dbType == DatabaseType.SQLServer)
            {
                szSQL = "SELECT OBJECTS.*" +
                    " FROM (SELECT" +
                    " a.OBJECT_ID," +
                    " a.READ_RIGHT," +
                    " a.WRITE_RIGHT," +
                    " a.EXECUTE_RIGHT," +
                    " a.CHANGE_RIGHT," +
                    " a.DELETE_RIGHT" +
                    " FROM " + sAclEntityTable + " a" +
                    " JOIN " + sAclEntryTable + " b" +
                    " ON a.ENTITY_ID = b.ACL_ENTITY_ID" +
                    " WHERE a.ACL_ID = @ACL_ID" +
                    " AND a.OBJECT_ID = @OBJECT_ID" +
                    " AND b.USER_ID = @USER_ID" +
                    ") AS OBJECTS";
            }
            else if (dbType.IsOracle())
            {
                szSQL = "SELECT OBJECTS.*" +
                    " FROM (SELECT" +
                    " a.OBJECT_ID," +
                    " a.READ_RIGHT," +
                    " a.WRITE_RIGHT," +
                    " a.EXECUTE_RIGHT," +
                    " a.CHANGE_RIGHT," +
                    " a.DELETE_RIGHT" +
                    " FROM " + sAclEntityTable + " a" +
                    " JOIN " + sAclEntryTable + " b" +
                    " ON a.ENTITY_ID = b.ACL_ENTITY_ID" +
                    " WHERE a.ACL_ID = :ACL_ID" +
                    " AND a.OBJECT_ID = :OBJECT_ID" +
                    " AND b.USER_ID = :USER_ID" +
                    ") OBJECTS";
            }

            NorneniaDBCommand command = _connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = szSQL;

            string szParamName = command.AddParameterIn("ObjectId", nornenia_rightref.OBJECTTYPE_ID);
            szParamName = command.AddParameterIn("AclId", nornenia_object_module_rights.ACL_ID);
            // UserId takes the place of GroupId. The object and ACL inputs are declared in the
            // same order as in the group form.
            szParamName = command.AddParameterIn("UserId", nornenia_object_module_rights.USER_ID);
            return command;
        }

        /// <summary>
        /// Unlike the group and user forms, this one joins no entry table and does not select
        /// OBJECT_ID. Its rows carry only the five rights.
        /// </summary>
        public NorneniaDBCommand CmdObjectAclRights3(NorneniaDBConnection _connection)
        {
            string sAclEntityTable = SchemaPrefix + "nornenia_acl_entity";

            // ACL_ID -1 selects the object's default row, with no user or group join. Oracle
            // gets a : placeholder, every other database type an @ placeholder.
            string szSQL = "SELECT" +
                " a.READ_RIGHT," +
                " a.WRITE_RIGHT," +
                " a.EXECUTE_RIGHT," +
                " a.CHANGE_RIGHT," +
                " a.DELETE_RIGHT" +
                " FROM " + sAclEntityTable + " a WHERE" +
                " a.ACL_ID = -1" +
                " AND a.OBJECT_ID = " + (dbType.IsOracle() ? ":OBJECT_ID" : "@OBJECT_ID");

            NorneniaDBCommand command = _connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = szSQL;

            // ObjectId is the only input, because the ACL id is fixed in the text.
            string szParamName = command.AddParameterIn("ObjectId", nornenia_rightref.OBJECTTYPE_ID);

            return command;
        }

        /// <summary>
        /// Module rights for one group in one ACL. The join to nornenia_acl_module keeps only entities
        /// that are modules. Several module rows can come back, one per entity.
        /// </summary>
        public NorneniaDBCommand CmdModuleAclRights1(NorneniaDBConnection _connection)
        {
            string sAclEntityTable = SchemaPrefix + "nornenia_acl_entity";
            string sAclEntryTable = SchemaPrefix + "nornenia_acl_entry";
            string sAclModuleTable = SchemaPrefix + "nornenia_acl_module";

            string szSQL = "";
            if (dbType == DatabaseType.SQLServer)
            {
                // The inner select also reads REF_ID, but the outer select returns only the five
                // rights in this order. Module rights have INSERT_RIGHT where object rights have
                // CHANGE_RIGHT.
                szSQL = "SELECT READ_RIGHT, WRITE_RIGHT, EXECUTE_RIGHT, INSERT_RIGHT, DELETE_RIGHT" +
                    " FROM (SELECT e.REF_ID, e.READ_RIGHT, e.WRITE_RIGHT, e.EXECUTE_RIGHT, e.INSERT_RIGHT, e.DELETE_RIGHT" +
                    " FROM " + sAclEntityTable + " e JOIN " + sAclModuleTable + " m" +
                    " ON e.ENTITY_ID = m.ENTITY_ID JOIN " + sAclEntryTable + " b" +
                    " ON e.ENTITY_ID = b.ACL_ENTITY_ID" +
                    " WHERE e.ACL_ID = @ACL_ID" +
                    " AND b.GROUP_ID = @GROUP_ID) e";
            }
            else if (dbType.IsOracle())
            {
                szSQL = "SELECT READ_RIGHT, WRITE_RIGHT, EXECUTE_RIGHT, INSERT_RIGHT, DELETE_RIGHT" +
                    " FROM (SELECT e.REF_ID, e.READ_RIGHT, e.WRITE_RIGHT, e.EXECUTE_RIGHT, e.INSERT_RIGHT, e.DELETE_RIGHT" +
                    " FROM " + sAclEntityTable + " e JOIN " + sAclModuleTable + " m" +
                    " ON e.ENTITY_ID = m.ENTITY_ID JOIN " + sAclEntryTable + " b" +
                    " ON e.ENTITY_ID = b.ACL_ENTITY_ID" +
                    " WHERE e.ACL_ID = :ACL_ID" +
                    " AND b.GROUP_ID = :GROUP_ID) e";
            };

            NorneniaDBCommand command = _connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = szSQL;

            // Declares two inputs (ACL and group) and no object id, so the result covers every
            // module entity in the ACL.
            string szParamName = command.AddParameterIn("AclId", nornenia_object_module_rights.ACL_ID);
            szParamName = command.AddParameterIn("GroupId", nornenia_object_module_rights.GROUP_ID);

            return command;
        }

        /// <summary>
        /// User counterpart of CmdModuleAclRights1. The entry rows are matched on USER_ID instead
        /// of GROUP_ID, and the columns and joins are the same.
        /// </summary>
        public NorneniaDBCommand CmdModuleAclRights2(NorneniaDBConnection _connection)
        {
            string sAclModuleTable = SchemaPrefix + "nornenia_acl_module";
            string sAclEntityTable = SchemaPrefix + "nornenia_acl_entity";
            string sAclEntryTable = SchemaPrefix + "nornenia_acl_entry";

            string szSQL = "";
            if (dbType == DatabaseType.SQLServer)
            {
                szSQL = "SELECT READ_RIGHT, WRITE_RIGHT, EXECUTE_RIGHT, INSERT_RIGHT, DELETE_RIGHT" +
                    " FROM (SELECT e.REF_ID, e.READ_RIGHT, e.WRITE_RIGHT, e.EXECUTE_RIGHT, e.INSERT_RIGHT, e.DELETE_RIGHT" +
                    " FROM " + sAclEntityTable + " e JOIN " + sAclModuleTable + " m" +
                    " ON e.ENTITY_ID = m.ENTITY_ID JOIN " + sAclEntryTable + " b" +
                    " ON e.ENTITY_ID = b.ACL_ENTITY_ID" +
                    " WHERE e.ACL_ID = @ACL_ID" +
                    " AND b.USER_ID = @USER_ID) e";
            }
            else if (dbType.IsOracle())
            {
                szSQL = "SELECT READ_RIGHT, WRITE_RIGHT, EXECUTE_RIGHT, INSERT_RIGHT, DELETE_RIGHT" +
                    " FROM (SELECT e.REF_ID, e.READ_RIGHT, e.WRITE_RIGHT, e.EXECUTE_RIGHT, e.INSERT_RIGHT, e.DELETE_RIGHT" +
                    " FROM " + sAclEntityTable + " e JOIN " + sAclModuleTable + " m" +
                    " ON e.ENTITY_ID = m.ENTITY_ID JOIN " + sAclEntryTable + " b" +
                    " ON e.ENTITY_ID = b.ACL_ENTITY_ID" +
                    " WHERE e.ACL_ID = :ACL_ID" +
                    " AND b.USER_ID = :USER_ID) e";
            };

            NorneniaDBCommand command = _connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = szSQL;

            string szParamName = command.AddParameterIn("AclId", nornenia_object_module_rights.ACL_ID);
            szParamName = command.AddParameterIn("UserId", nornenia_object_module_rights.USER_ID);

            return command;
        }

        /// <summary>
        /// Reads module rights from the default ACL -1. The text has no placeholders, so it is the
        /// same for every database type and declares no parameters.
        /// </summary>
        public NorneniaDBCommand CmdModuleAclRights3(NorneniaDBConnection _connection)
        {
            string sAclModuleTable = SchemaPrefix + "nornenia_acl_module";
            string sAclEntityTable = SchemaPrefix + "nornenia_acl_entity";

            string szSQL = "SELECT e.READ_RIGHT, e.WRITE_RIGHT, e.EXECUTE_RIGHT, e.INSERT_RIGHT, e.DELETE_RIGHT" +
                " FROM " + sAclEntityTable + " e JOIN " + sAclModuleTable + " m" +
                " ON e.ENTITY_ID = m.ENTITY_ID WHERE e.ACL_ID = -1";

            NorneniaDBCommand command = _connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = szSQL;

            return command;
        }

        /// <summary>
        /// Lists the ACLs a user may see, sorted by name. A row qualifies if the user has an index
        /// row for it, if it is the default ACL -1, if it is public (PRIVATE = 'N'), or if it is
        /// private and was created by the login that the schema's pamsa.context$getLogin() returns.
        /// </summary>
        public NorneniaDBCommand CmdAclList(NorneniaDBConnection _connection, int userId)
        {
            NorneniaDBCommand command = _connection.CreateCommand();

            command.CommandType = CommandType.Text;
            command.CommandText = "SELECT ACL_ID, NAME, ACLTYPE, PRIVATE" +
                " FROM " + SchemaPrefix + "nornenia_acl_ref" +
                " WHERE ACL_ID IN (SELECT distinct ACL_ID FROM " + SchemaPrefix + "nornenia_acl_index WHERE USER_ID = " + userId.ToString() + ")" +
                " OR ACL_ID = -1" +
                " OR PRIVATE = 'N' OR (PRIVATE = 'Y' AND CREATED_BY = " + SchemaPrefix + "pamsa.context$getLogin())" +
                " ORDER BY NAME ASC";

            command.AddParameterInType("P_USER_ID", DbType.Int32);
            return command;
        }

        /// <summary>
        /// Lists ACLs filtered by name prefix, type, privacy and sharing, sorted by name. Each
        /// filter begins as an empty string and becomes an AND fragment only when its input asks
        /// for it. The fragments are then attached to the three OR branches of the final WHERE.
        /// </summary>
        public NorneniaDBCommand CmdAclListByName(NorneniaDBConnection _connection, string namePrefix,
            string aclType, string aclPrivate, bool onlyForShare, int userId)
        {
            string szNamePrefix = "";
            string aclTypeClause = "";
            string textAclType = "";
            string privateClause = "";
            string sharedClause = "";

            // An empty namePrefix adds no name filter.
            if (namePrefix != "")
            {
                // On Oracle, both NAME and the prefix are upper-cased, so the match ignores case.
                // For example, prefix "ab" gives " AND upper(NAME) LIKE 'AB%'". On SQL Server the
                // prefix goes in as given. EscapeSqlLiteral does not touch % or _, so an _ in the
                // prefix still matches any single character.
                if (dbType == DatabaseType.SQLServer)
                    szNamePrefix = " AND NAME LIKE '" + EscapeSqlLiteral(namePrefix) + "%'";
                else if (dbType.IsOracle())
                    szNamePrefix = " AND upper(NAME) LIKE '" + EscapeSqlLiteral(namePrefix.ToUpper()) + "%'";
            }

            // "TEXTUAL" and "" both mean no type filter.
            if (aclType != "TEXTUAL" && aclType != "")
            {
                if (aclType != "CONT_OBJ")
                {
                    // Any type other than CONT_OBJ must match exactly. textAclType goes only on
                    // the CREATED_BY branch and also requires ACLTYPE to be non-null there.
                    aclTypeClause = " AND ACLTYPE = '" + EscapeSqlLiteral(aclType) + "'";
                    textAclType = " AND ACLTYPE IS NOT NULL";
                }
                else
                {
                    // CONT_OBJ widens the filter to all three container types: CONT_OBJ,
                    // CONT_GROUP and CONT_NODE.
                    aclTypeClause = " AND (ACLTYPE = 'CONT_OBJ' OR ACLTYPE = 'CONT_GROUP' OR ACLTYPE = 'CONT_NODE')";
                }
            }

            // "PRIVATE" keeps only private ACLs of one creator. Any other value besides "TEXTUAL"
            // and "" keeps only public ones.
            if (aclPrivate != "TEXTUAL" && aclPrivate != "")
            {
                if (aclPrivate == "PRIVATE")
                {
                    // With userId -1 the creator is the current login. Otherwise it is the given
                    // numeric id.
                    if (userId == -1)
                    {
                        privateClause = " AND PRIVATE = 'Y' AND CREATED_BY = pamsa.context$getLogin()";
                    }
                    else
                    {
                        privateClause = " AND (PRIVATE = 'Y' AND CREATED_BY = " + userId.ToString() + ")";
                    }
                }
                else
                {
                    privateClause = " AND PRIVATE = 'N'";
                }
            }
            else if (userId != -1)
            {
                // The same clause is put into every OR branch of the final query, so it limits
                // each of them.
                privateClause = " AND ((PRIVATE = 'Y' AND CREATED_BY = " + userId.ToString() + ") OR PRIVATE = 'N')";
            }

            // This fragment is appended after privateClause on every branch. If aclPrivate is
            // "PRIVATE" as well, each branch then needs PRIVATE to be both 'Y' and 'N', and no row
            // matches.
            if (onlyForShare)
            {
                sharedClause = " AND PRIVATE = 'N'";
            }

            NorneniaDBCommand command = _connection.CreateCommand();

            command.CommandType = CommandType.Text;
            // The OR branches are not grouped, so AND binds tighter: each filter applies only to
            // the branch it is joined to. szNamePrefix, privateClause, aclTypeClause and
            // sharedClause join the nornenia_acl_index branch,
            // privateClause, aclTypeClause and sharedClause join the ACL_ID = -1 branch, and the
            // last group joins the CREATED_BY branch. Changing the order of these pieces changes
            // which rows match.
            command.CommandText = "SELECT ACL_ID, NAME, ACLTYPE, PRIVATE" +
                " FROM " + SchemaPrefix + "nornenia_acl_ref" +
                " WHERE (ACL_ID IN (SELECT distinct ACL_ID FROM " + SchemaPrefix + "nornenia_acl_index)" +
                szNamePrefix + privateClause + aclTypeClause + sharedClause +
                " OR ACL_ID = -1" +
                privateClause + aclTypeClause + sharedClause +
                " OR CREATED_BY = " + SchemaPrefix + "pamsa.context$getLogin()" +
                szNamePrefix + privateClause + sharedClause + textAclType +
                ")" +
                " ORDER BY NAME ASC";

            string paramName = command.AddParameterInType("P_USER_ID", DbType.Int32);
            return command;
        }

        /// <summary>
        /// Counts the rows that CmdAclListByName would list for the same inputs. It builds the
        /// fragments the same way and drops ORDER BY, which a count does not need. The count
        /// matches the list only while both WHERE texts are kept in step, so a change to one method
        /// has to be made in the other too.
        /// </summary>
        public NorneniaDBCommand CmdAclListByNameCount(NorneniaDBConnection _connection, string namePrefix,
            string aclType, string aclPrivate, bool onlyForShare, int userId)
        {
            string szNamePrefix = "";
            string aclTypeClause = "";
            string textAclType = "";
            string privateClause = "";
            string sharedClause = "";

            if (namePrefix != "")
            {
                if (dbType == DatabaseType.SQLServer)
                    szNamePrefix = " AND NAME LIKE '" + EscapeSqlLiteral(namePrefix) + "%'";
                else if (dbType.IsOracle())
                    szNamePrefix = " AND upper(NAME) LIKE '" + EscapeSqlLiteral(namePrefix.ToUpper()) + "%'";
            }

            // The nested tests cover the same cases as the single condition in CmdAclListByName:
            // "TEXTUAL" or "" means no type filter, CONT_OBJ means the three container types, and
            // any other value means an exact match.
            if (aclType != "TEXTUAL")
            {
                if (aclType != "")
                {
                    if (aclType != "CONT_OBJ")
                    {
                        aclTypeClause = " AND ACLTYPE = '" + EscapeSqlLiteral(aclType) + "'";
                        textAclType = " AND ACLTYPE IS NOT NULL";
                    }
                    else
                    {
                        aclTypeClause = " AND (ACLTYPE = 'CONT_OBJ' OR ACLTYPE = 'CONT_GROUP' OR ACLTYPE = 'CONT_NODE')";
                    }
                }
            }

            if (aclPrivate != "TEXTUAL" && aclPrivate != "")
            {
                if (aclPrivate == "PRIVATE")
                {
                    if (userId == -1)
                    {
                        privateClause = " AND PRIVATE = 'Y' AND CREATED_BY = pamsa.context$getLogin()";
                    }
                    else
                    {
                        privateClause = " AND (PRIVATE = 'Y' AND CREATED_BY = " + userId.ToString() + ")";
                    }
                }
                else
                {
                    privateClause = " AND PRIVATE = 'N'";
                }
            }
            else if (userId != -1)
            {
                privateClause = " AND ((PRIVATE = 'Y' AND CREATED_BY = " + userId.ToString() + ") OR PRIVATE = 'N')";
            }

            if (onlyForShare)
            {
                sharedClause = " AND PRIVATE = 'N'";
            }

            NorneniaDBCommand command = _connection.CreateCommand();

            command.CommandType = CommandType.Text;
            // count(ACL_ID) returns a single row with a single value. It is 0 when no ACL matches.
            command.CommandText = "SELECT count(ACL_ID)" +
                " FROM " + SchemaPrefix + "nornenia_acl_ref" +
                " WHERE (ACL_ID IN (SELECT distinct ACL_ID FROM " + SchemaPrefix + "nornenia_acl_index)" +
                szNamePrefix + privateClause + aclTypeClause + sharedClause +
                " OR ACL_ID = -1" +
                privateClause + aclTypeClause + sharedClause +
                " OR CREATED_BY = " + SchemaPrefix + "pamsa.context$getLogin()" +
                szNamePrefix + privateClause + sharedClause + textAclType +
                ")";

            string paramName = command.AddParameterInType("P_USER_ID", DbType.Int32);
            return command;
        }

        /// <summary>
        /// Returns the distinct GROUP_ID and USER_ID pairs that have entry rows on any object
        /// entity or module entity of one ACL. UNION, unlike UNION ALL, removes pairs that occur in
        /// both halves or more than once in one half.
        /// </summary>
        public NorneniaDBCommand CmdAclUsersAndGroups(NorneniaDBConnection _connection)
        {
            string sAclObjectEntityTable = SchemaPrefix + "nornenia_acl_object_entity";
            string sAclModuleEntityTable = SchemaPrefix + "nornenia_acl_module_entity";
            string sAclEntryTable = SchemaPrefix + "nornenia_acl_entry";

            string szSQL = "";
            if (dbType == DatabaseType.SQLServer)
            {
                // The ACL placeholder appears in both halves of the UNION, but a single AclId
                // parameter is declared below.
                szSQL = "SELECT GROUP_ID, USER_ID" +
                " FROM " + sAclEntryTable + " b, " + sAclObjectEntityTable + " a" +
                " WHERE a.ENTITY_ID = b.ACL_ENTITY_ID" +
                " AND a.ACL_ID = @ACL_ID" +
                " UNION SELECT GROUP_ID, USER_ID" +
                " FROM " + sAclEntryTable + " b, " + sAclModuleEntityTable + " a" +
                " WHERE a.ENTITY_ID = b.ACL_ENTITY_ID" +
                " AND a.ACL_ID = @ACL_ID";
            }
            else if (dbType.IsOracle())
            {
                szSQL = "SELECT GROUP_ID, USER_ID" +
                " FROM " + sAclEntryTable + " b, " + sAclObjectEntityTable + " a" +
                " WHERE a.ENTITY_ID = b.ACL_ENTITY_ID" +
                " AND a.ACL_ID = :ACL_ID" +
                " UNION SELECT GROUP_ID, USER_ID" +
                " FROM " + sAclEntryTable + " b, " + sAclModuleEntityTable + " a" +
                " WHERE a.ENTITY_ID = b.ACL_ENTITY_ID" +
                " AND a.ACL_ID = :ACL_ID";
            }
            NorneniaDBCommand command = _connection.CreateCommand();

            command.CommandType = CommandType.Text;
            command.CommandText = szSQL;

            // The parameter is typed from the norneniaAclref ACL_ID definition.
            string paramName = command.AddParameterIn("AclId", norneniaAclref.ACL_ID);

            return command;
        }

        /// <summary>
        /// Calls the procedure that sets a user's taskbox access. The five inputs and one output
        /// are declared in this order. After execution, p_right_has_changed carries the procedure's
        /// integer result back to the caller.
        /// </summary>
        public NorneniaDBCommand CmdSetTaskboxAccess(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand command = _connection.CreateCommand();


            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = SchemaPrefix + "nornenia_spi_set_taskbox_access";

            string id = command.AddParameterInType("p_user_id", DbType.Int32);
            string execute_on = command.AddParameterInType("p_execute_on", DbType.Boolean);
            string save_as_default = command.AddParameterInType("p_save_as_default", DbType.Int32);
            // p_right_synonym takes its type from the RIGHT_SYNONYM definition of
            // nornenia_rightref, not from a DbType.
            string module_right_integer = command.AddParameterIn("p_right_synonym", nornenia_rightref.RIGHT_SYNONYM);
            string group_id = command.AddParameterInType("p_group_id", DbType.Int32);
            string right_has_changed = command.AddParameterOut("p_right_has_changed", DbType.Int32);

            return command;
        }

        /// <summary>
        /// Calls the procedure that removes a user or group from a taskbox. It passes the same
        /// first three inputs as CmdSetTaskboxAccess and declares no output.
        /// </summary>
        public NorneniaDBCommand CmdRemoveUGFromTaskbox(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand command = _connection.CreateCommand();

            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = SchemaPrefix + "nornenia_spi_remove_ug_from_taskbox";

            string user_id = command.AddParameterInType("p_user_id", DbType.Int32);
            string execute_on = command.AddParameterInType("p_execute_on", DbType.Boolean);
            string reset_rights = command.AddParameterInType("p_save_as_default", DbType.Int32);

            return command;
        }

        /// <summary>
        /// Calls the procedure that resets custom activities. A single 16-bit P_TYPE_ input tells
        /// it which kind to reset.
        /// </summary>
        public NorneniaDBCommand CmdResetCustomActions(NorneniaDBConnection _connection)
        {
            NorneniaDBCommand command = _connection.CreateCommand();

            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = SchemaPrefix + "NORNENIA_AC_RESET_CUSTOM_ACTIVITIES";

            string resetType = command.AddParameterInType("P_TYPE_", DbType.Int16);

            return command;
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal. Each single quote becomes two: for
        /// example, it's becomes it''s, which the database reads back as one quote inside the
        /// string. A null value is returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
