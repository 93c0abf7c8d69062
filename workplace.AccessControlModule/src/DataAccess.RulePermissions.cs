namespace workplace.AccessControlModule
{
    using System;
    using System.Data;
    using workplace.AccessControlCommon;
    using static Nornenia.DB.DBAccess;

    /// <summary>
    /// Rule permission rows (table fa_permount, looked up by AddRulePermission on
    /// TABLE_NAME, COLUMN_NAME and VALUE): the import entry points under the names AccessControlModule
    /// and Services call, and the insert/update that AddRulePermission runs.
    /// </summary>
    public partial class DataAccess
    {
        /// <summary>Imports one rule permission from the loader (see AddRulePermission).</summary>
        internal void ImportRulePermission(DBConnectionLogger con, IDbTransaction trans, string schema, RulePermission rulePermission)
        {
            AddRulePermission(con, trans, schema, rulePermission);
        }

        /// <summary>Inserts or updates one rule permission (see AddRulePermission).</summary>
        public void Consinsert(DBConnectionLogger con, IDbTransaction trans, string schema, RulePermission rulePermission)
        {
            AddRulePermission(con, trans, schema, rulePermission);
        }

        /// <summary>Adds the row of a new rule permission; returns the rows written.</summary>
        private int InsertPermissionTables(DBConnectionLogger norneniaDb, IDbTransaction transaction, string norneniaTableSchema, RulePermission rulePermission)
        {
            using (NorneniaDBCommand cmd = ((NorneniaDBConnection)norneniaDb).CreateCommand(transaction))
            {
                cmd.CommandText = string.Format(
                    "insert into {0}fa_permount (TABLE_ID, TABLE_NAME, COLUMN_NAME, VALUE, PARENT_RULE_ID, ACL_ID) values ({1}, {2}, {3}, {4}, {5}, {6})",
                    norneniaTableSchema,
                    cmd.AddParameterIn("@TableId", DbType.Int32, rulePermission.TableID),
                    cmd.AddParameterIn("@TableName", DbType.AnsiString, rulePermission.TableName),
                    cmd.AddParameterIn("@ColumnName", DbType.AnsiString, (object)NullIfEmpty(rulePermission.ColumnName) ?? DBNull.Value),
                    cmd.AddParameterIn("@Value", DbType.String, (object)NullIfEmpty(rulePermission.ColumnValue) ?? DBNull.Value),
                    cmd.AddParameterIn("@ParentRuleId", DbType.Int32, rulePermission.ParentID),
                    cmd.AddParameterIn("@AclId", DbType.Int32, rulePermission.AclID));
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Updates the owner table, parent rule and ACL of the rule permission rulePermission.ID; returns the rows written.</summary>
        private int UpdatePermissionTables(DBConnectionLogger norneniaDb, IDbTransaction transaction, string norneniaTableSchema, RulePermission rulePermission)
        {
            using (NorneniaDBCommand cmd = ((NorneniaDBConnection)norneniaDb).CreateCommand(transaction))
            {
                cmd.CommandText = string.Format(
                    "update {0}fa_permount set TABLE_ID = {1}, PARENT_RULE_ID = {2}, ACL_ID = {3} where RULE_ID = {4}",
                    norneniaTableSchema,
                    cmd.AddParameterIn("@TableId", DbType.Int32, rulePermission.TableID),
                    cmd.AddParameterIn("@ParentRuleId", DbType.Int32, rulePermission.ParentID),
                    cmd.AddParameterIn("@AclId", DbType.Int32, rulePermission.AclID),
                    cmd.AddParameterIn("@RuleId", DbType.Int32, rulePermission.ID));
                return cmd.ExecuteNonQuery();
            }
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
