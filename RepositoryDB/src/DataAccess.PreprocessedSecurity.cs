/*
 * Writes preprocessed security rows for a repository and adds columns to master-item tables.
 * SetPreprocessedSecurity builds one parameterized UPDATE for the custom columns and one INSERT
 * template. It then runs the INSERT again for each right, changing only the parameter values, and
 * takes each right's ACL id from FolderAcl or DocumentAcl. MasterItemColumnExists and
 * CreateMasterItemColumn each take a connection from the configuration manager and dispose it when
 * done. CreateMasterItemColumn checks both names with IsSafeSqlIdentifier before it builds any
 * SQL, because the names are written into the statement text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Nornenia.API.Loader;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using HierarchyCommon;
using System.Data.SqlClient;
using Nornenia.Common;
using Nornenia.Archive;
using log4net;
using System.Xml.Serialization;
using inPoint.Common;
using wpcommon;
using System.Text.RegularExpressions;

namespace RepositoryDB
{
    public partial class DataAccess : IRepositoryDataAccess2
    {
        /// <summary>
        /// Checks that the repository is preprocessed and that one property is supplied per custom
        /// column, then updates the permission table and inserts one access row per right. A null
        /// connection makes this method open and dispose its own connection, and a null
        /// transaction makes it begin, commit and dispose its own transaction. A caller's
        /// transaction is neither committed nor disposed here.
        /// </summary>
        public static void SetPreprocessedSecurity(
          Repository rep,
          List<Nornenia.API.NameValue> preprocessedProperties,
          List<AssignedRights> rights,
          NorneniaDBConnection connection,
          IDbTransaction transaction,
          int aclId = 0)
        {
            // Both locals are declared outside the try so the finally block can see them, and they
            // stay null until assigned.
            NorneniaDBConnection norneniaDbConnection = (NorneniaDBConnection)null;
            IDbTransaction dbTransaction = (IDbTransaction)null;
            if (rep.SecurityMode != RepositorySecurityMode.Preprocessed)
                throw new ApplicationException(string.Format("DataAccess: AddPreprocessedSecurity: repository {0} is non preprocessed repository.", (object)rep.repositoryName));
            // Only the counts are compared here; names are matched column by column in the loop
            // below. For example, custom columns A,B with properties A,C pass this check but fail
            // when B is looked up.
            if (rep.PreprocessedPermStructure.CustomColumns.Count != preprocessedProperties.Count)
                throw new ArgumentException(string.Format("DataAccess: AddPreprocessedSecurity: illegal preprocessed security properties combination for {0} repository.", (object)rep.repositoryName));
            try
            {
                if (connection == null)
                    norneniaDbConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
                else
                    norneniaDbConnection = connection;
                if (transaction == null)
                    dbTransaction = norneniaDbConnection.BeginTransaction();
                else
                    dbTransaction = transaction;
                // Owner-qualified table name, for example owner "dbo" and permission table "perm"
                // give "dbo.perm".
                string fullTableName = rep.owner + "." + rep.permissionTableName;
                // This command holds the INSERT, and the inner command holds the UPDATE; each
                // keeps its own parameter set on the same transaction.
                using (NorneniaDBCommand norneniaDbCommand1 = norneniaDbConnection.CreateCommand(dbTransaction))
                {
                    using (NorneniaDBCommand norneniaDbCommand2 = norneniaDbConnection.CreateCommand(dbTransaction))
                    {
                        // stringBuilder1 collects the INSERT column list and stringBuilder2 the
                        // matching placeholders, appended in the same order so that column and
                        // value line up.
                        StringBuilder stringBuilder1 = new StringBuilder();
                        StringBuilder stringBuilder2 = new StringBuilder();
                        stringBuilder1.Append("nornenia_acl_id");
                        // AddParameterInType adds a parameter with no value and returns its
                        // placeholder text; the value is filled in per row through SetParamValue.
                        stringBuilder2.Append(norneniaDbCommand1.AddParameterInType("nornenia_acl_id", DbType.Int32));
                        // A nornenia_user_id column is only added when the caller's properties do not
                        // already supply one, so the same column is never listed twice in the
                        // INSERT.
                        if (preprocessedProperties.FirstOrDefault<Nornenia.API.NameValue>((Func<Nornenia.API.NameValue, bool> )(pp => string.Equals(pp.Name, "nornenia_user_id", StringComparison.InvariantCultureIgnoreCase))) == null)
                        {
                            stringBuilder1.Append(",");
                            stringBuilder1.Append("nornenia_user_id");
                            stringBuilder2.Append(",");
                            stringBuilder2.Append(norneniaDbCommand1.AddParameterInType("nornenia_user_id", DbType.Int32));
                        }
                        // Same rule as nornenia_user_id: the group column is added only when no
                        // property of that name exists, compared without regard to case.
                        if (preprocessedProperties.FirstOrDefault<Nornenia.API.NameValue>((Func<Nornenia.API.NameValue, bool> )(pp => string.Equals(pp.Name, "nornenia_group_id", StringComparison.InvariantCultureIgnoreCase))) == null)
                        {
                            stringBuilder1.Append(",");
                            stringBuilder1.Append("nornenia_group_id");
                            stringBuilder2.Append(",");
                            stringBuilder2.Append(norneniaDbCommand1.AddParameterInType("nornenia_group_id", DbType.Int32));
                        }
                        if (aclId != 0)
                        {
                            stringBuilder1.Append(",");
                            stringBuilder1.Append("nornenia_acl_id");
                            stringBuilder2.Append(",");
                            stringBuilder2.Append(norneniaDbCommand1.AddParameterIn("nornenia_acl_id", DbType.Int32, (object)aclId));
                        }
                        StringBuilder stringBuilder3 = new StringBuilder();
                        // num counts the custom columns so that a comma goes before every SET item
                        // except the first.
                        int num = 0;
                        foreach (string str in (rep).PreprocessedPermStructure.CustomColumns)
                        {
                            ++num;
                            // The property is matched to the column by name, ignoring case.
                            Nornenia.API.NameValue nameValue = preprocessedProperties.FirstOrDefault<Nornenia.API.NameValue>((Func<Nornenia.API.NameValue, bool> )(p => string.Equals(p.Name, str, StringComparison.InvariantCultureIgnoreCase)));
                            if (nameValue == null)
                                throw new ArgumentException(string.Format("DataAccess: AddPreprocessedSecurity: preprocessed security structure does not contains {0} field for {1} repository.", (object)str, (object)rep.repositoryName));
                            // The INSERT uses the field's own ColumnName spelling, while the SET
                            // clause uses the name as it appears in CustomColumns.
                            RepositoryField repositoryField = (rep).repositoryFieldList.FirstOrDefault<HierarchyCommon.RepositoryField>((Func<RepositoryField, bool> )(f => string.Equals((f).ColumnName, str, StringComparison.InvariantCultureIgnoreCase)));
                            stringBuilder1.Append(",");
                            stringBuilder1.Append(repositoryField.ColumnName);
                            if (num > 1)
                                stringBuilder3.Append(",");
                            stringBuilder3.Append(str);
                            // Each SET item is the column name, "=@", and the text that
                            // AddParameterIn returns for the UPDATE command.
                            stringBuilder3.Append("=@");
                            // String types pass the field's DataLength as the parameter size, and
                            // other types leave it out; both commands get their own parameter
                            // carrying the same value.
                            switch (repositoryField.DbType)
                            {
                                case DbType.AnsiString:
                                case DbType.String:
                                case DbType.AnsiStringFixedLength:
                                case DbType.StringFixedLength:
                                    stringBuilder2.Append(",");
                                    stringBuilder2.Append(norneniaDbCommand1.AddParameterIn(str, repositoryField.DbType, (object)nameValue.Value, repositoryField.DataLength));
                                    stringBuilder3.Append(norneniaDbCommand2.AddParameterIn(str, repositoryField.DbType, (object)nameValue.Value, repositoryField.DataLength));
                                    // continue moves on to the next custom column, because nothing
                                    // follows the switch inside the loop.
                                    continue;
                                default:
                                    stringBuilder2.Append(",");
                                    stringBuilder2.Append(norneniaDbCommand1.AddParameterIn(str, repositoryField.DbType, (object)nameValue.Value));
                                    stringBuilder3.Append(norneniaDbCommand2.AddParameterIn(str, repositoryField.DbType, (object)nameValue.Value));
                                    continue;
                            }
                        }
                        (norneniaDbCommand2).CommandText = (string.Format("UPDATE {0} SET {1}", fullTableName, (stringBuilder3).ToString()));
                        // The UPDATE runs once, before any row is inserted, and its affected-row
                        // count is not used.
                        int num1 = (norneniaDbCommand2).ExecuteNonQuery();
                        (norneniaDbCommand1).CommandText = (string.Format("INSERT INTO {0} ({1}) VALUES ({2})", fullTableName, (stringBuilder1).ToString(), (stringBuilder2).ToString()));
                        foreach (AssignedRights assignedRights in rights)
                        {
                            // An id of 0 means none and is written as DBNull, so an entry that has
                            // only a group id inserts a null user id.
                            if (assignedRights.UserId != 0)
                                ((norneniaDbCommand1)).SetParamValue( "nornenia_user_id", (object)assignedRights.UserId);
                            else
                                ((norneniaDbCommand1)).SetParamValue( "nornenia_user_id", (object)DBNull.Value);
                            if (assignedRights.GroupId != 0)
                                ((norneniaDbCommand1)).SetParamValue( "nornenia_group_id", (object)assignedRights.GroupId);
                            else
                                ((norneniaDbCommand1)).SetParamValue( "nornenia_group_id", (object)DBNull.Value);
                            // Each folder right and each document right writes its own row; user
                            // and group stay fixed for that entry while nornenia_acl_id changes per
                            // row. Null lists are skipped and write nothing.
                            if (assignedRights.FolderRights != null)
                            {
                                foreach (FolderRights folderRight in assignedRights.FolderRights)
                                {
                                    // The folder right is mapped to an ACL, and that ACL's RightId
                                    // fills nornenia_acl_id for this row.
                                    FolderAcl folderAcl = FolderAcl.GetFolderAcl(folderRight);
                                    ((norneniaDbCommand1)).SetParamValue( "nornenia_acl_id", (object)folderAcl.RightId);
                                    int num2 = ((norneniaDbCommand1)).ExecuteNonQuery();
                                }
                            }
                            if (assignedRights.DocumentRights != null)
                            {
                                foreach (DocumentRights documentRight in assignedRights.DocumentRights)
                                {
                                    DocumentAcl documentAcl = DocumentAcl.GetDocumentAcl(documentRight);
                                    ((norneniaDbCommand1)).SetParamValue( "nornenia_acl_id", (object)documentAcl.RightId);
                                    int num2 = ((norneniaDbCommand1)).ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
                // Only a transaction begun here is committed. An exception skips this line, and
                // the finally block then disposes the uncommitted transaction.
                if (transaction == null)
                    ((IDbTransaction)dbTransaction).Commit();
            }
            finally
            {
                // The null check covers a failure that occurs before any transaction exists, for
                // example when BeginTransaction throws.
                if (transaction == null && dbTransaction != null)
                {
                    ((IDisposable)dbTransaction).Dispose();
                    dbTransaction = (IDbTransaction)null;
                }
                // The connection is disposed only when it came from the configuration manager
                // rather than from the caller.
                if (connection == null)
                {
                    ((IDisposable)norneniaDbConnection).Dispose();
                    norneniaDbConnection = (NorneniaDBConnection)null;
                }
            }
        }

        /// <summary>
        /// Returns CheckTableColumn's answer, checked with no transaction; an exception still
        /// passes to the caller after the connection is disposed.
        /// </summary>
        public bool MasterItemColumnExists(string fullTableName, string columnName)
        {
                bool retBool = false;
            NorneniaDBConnection norneniaDbConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
            try
            {
                    retBool = norneniaDbConnection.CheckTableColumn((IDbTransaction)null, fullTableName, columnName);
    }
            finally
            {
                if (norneniaDbConnection != null)
                {
                    ((IDisposable)norneniaDbConnection).Dispose();
                }
            }
            return retBool;
        }

            /// <summary>
            /// Returns true only when the ALTER TABLE ran. A rejected name, an existing column or
            /// any exception gives false, and all but the existing column are logged.
            /// </summary>
            public bool CreateMasterItemColumn(string fullTableName, string columnName, DbType dbtype)
            {
                if (!IsSafeSqlIdentifier(fullTableName) || !IsSafeSqlIdentifier(columnName))
                {
                    logger.ErrorFormat("Invalid table or column name. {0} column not created in {1} table.", columnName, fullTableName);
                    return false;
                }
                try
                {
                    using (var connection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                    {
                        // An existing column returns false without logging, so a false result
                        // alone does not tell this case from a failure.
                        if (connection.CheckTableColumn(null, fullTableName, columnName))
                        {
                            return false;
                        }

                        using (var command = connection.CreateCommand(null))
                        {
                            string commandText = string.Empty;
                            // The type is written with the engine's name of the first FieldType that
                            // maps to dbtype, for example "integer" for Int32 on PostgreSQL.
                            commandText = string.Format("ALTER TABLE {0} ADD {1} {2}", fullTableName, columnName, Nornenia.DB.DBAccess.GetColumnDataType(connection.TypeOfDb,
                                ((FieldType[])Enum.GetValues(typeof(FieldType))).First(t => t != FieldType.Unknown && Nornenia.DB.DBAccess.GetDbType(t) == dbtype)));
                            command.CommandText = commandText;
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Error while alter {0} table. {1} column with {2} type not created. {3}", fullTableName, columnName, dbtype, ex);
                    return false;
                }
                return true;
            }

        /// <summary>
        /// Accepts only word characters, dots and square brackets, so "[dbo].[items]" passes while
        /// "items; x" fails on the semicolon and the space; null or empty input gives false.
        /// </summary>
        private static bool IsSafeSqlIdentifier(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[\w\.\[\]]+$");
        }
    }
}
