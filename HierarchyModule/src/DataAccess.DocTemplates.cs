/*
 * Provides tenant-scoped read, search, update and delete of document template rows on the partial
 * DataAccess class, together with table descriptors and plain data holders. Each operation is
 * timed by a NorneniaStopWatch and gets its database context from
 * ConfigurationFileManager.CreateOrShareConnection, using the optional dbCon and dbTrn. Commands
 * name their table through IpDocTable, and queries build on the shared select text
 * cmdDocTemplateSelect, mapping each row with ReadDocTemplateEntry. Every operation filters on
 * both the template id or filters and TENANT_ID, so rows of another tenant are never read or
 * changed. Update and delete commit only when at least one row was affected.
 */
#region Includes

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using inPoint.Common;
using Nornenia;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using HierarchyCommon;
using inPoint.Fulltext.API;
using Nornenia.DB;
using wpcommon;

#endregion Includes

namespace HierarchyModule
{
    public partial class DataAccess
        : IDocTemplatesDataAccess
    {
        #region IP_DESKTOPLINK

        public partial class NORNENIA_DESKTOPLINKS : NorneniaDBTableInfo
        {
            //COLUMNS
            public ColumnInfo LINKID;//NUMBER(18,0)
            /// <summary>
            /// Each ColumnInfo field names one column of the desktop link table; the trailing
            /// comment on each field records that column's database type and size.
            /// </summary>
            public ColumnInfo CREATORUSERID; //NUMBER(3,0)
            public ColumnInfo DESKUSERID; //NUMBER(3,0)
            public ColumnInfo DESKGROUPID; //NUMBER(3,0)
            public ColumnInfo URL;//NVARCHAR2(255)
            public ColumnInfo DESKNAME;//NVARCHAR2(255)
            public ColumnInfo ELEMENTTYPE;//NUMBER(1,0)
            public ColumnInfo SHARINGSTART;//DATE
            public ColumnInfo EXPIRATION;//DATE
            public ColumnInfo ACL_ID; //NUMBER(8,0)
            public ColumnInfo LINKTYPE; //NUMBER(1,0)
            public ColumnInfo EID; //NVARCHAR2(255)
            public ColumnInfo BREADCRUMB;//NVARCHAR2(2000)
            public ColumnInfo ORDERID;//NUMBER(18,0)
            public ColumnInfo WORKFLOW_ID;//NUMBER(18,0)
            public ColumnInfo BASKET_COMMENT;//NUMBER(1,0)
            //
            public NORNENIA_DESKTOPLINKS(string fullName, NorneniaDBConnection dbConn)
                : base(fullName, dbConn)
            {
            }
        }
        #endregion IP_DESKTOPLINK

        #region CreateDocumentAcl

        /// <summary>
        /// Lock information for locked Documents
        /// </summary>
        public partial class DocLockInfo
        {
            #region Members
            /// <summary>
            /// Document ID
            /// </summary>
            public EID eid;
            /// <summary>
            /// User ID who lock the document
            /// </summary>
            public int checkoutUserId = 0;
            /// <summary>
            /// Date of the document checkout
            /// </summary>
            public DateTime checkoutDate = DateTime.MinValue;
            #endregion Members
        }

        /// <summary>
        /// Information for locked Documents
        /// </summary>
        public class DocCheckoutInfo
        {
            #region Members
            /// <summary>
            /// Complete file name in webdav
            /// </summary>
            public string webDavName;
            /// <summary>
            /// Online file exist on: machine name or url for webdav
            /// </summary>
            public string checkoutMachine;
            /// <summary>
            /// Lock information
            /// </summary>
            public DocLockInfo lockInfo = null;
            #endregion Members

        }

        #endregion CreateDocumentAcl

        #region Document templates

        /// <summary>
        /// In-memory form of one document template row, with one field per IP_DOCTEMPLATE column. A
        /// null Id marks an entry that has no stored row yet, and DocTemplate_Update rejects such
        /// an entry.
        /// </summary>
        public class DocTemplateEntry
        {
            #region Member
            public long? Id;
            public int TenantId;
            public string Name;
            public string Description;
            public string Icon;
            public bool IsDefault;
            public string TemplatePath; // relative path
            public string DocumentName;
            #endregion Member

            /// <summary>
            /// Builds a short log label from the id and tenant only. For example, Id=5 and
            /// TenantId=2 give "entry(id=5,tenant=2) ", and a null Id gives "entry(no id,tenant=2)
            /// ", both with a trailing space.
            /// </summary>
            public override string ToString() { return string.Concat("entry(", Id.HasValue ? string.Format("id={0:D}", Id) : "no id", string.Format(",tenant={0:D})", TenantId), " "); }
        }

        /// <summary>
        /// Column descriptor for the document template table, reached through IpDocTable; the
        /// queries below build their SQL from its column names.
        /// </summary>
        public class IP_DOCTEMPLATE : NorneniaDBTableInfo
        {
            public ColumnInfo ID;
            public ColumnInfo TENANT_ID;
            public ColumnInfo NAME;
            public ColumnInfo DESCRIPTION;
            public ColumnInfo ICON;
            public ColumnInfo IS_DEFAULT;
            public ColumnInfo TEMPLATE_PATH;
            public ColumnInfo DOCUMENT_NAME;

            public IP_DOCTEMPLATE(string fullName, NorneniaDBConnection dbConn)
                : base(fullName, dbConn)
            {
            }
        }

        /// <summary>
        /// Returns the template with the given id in the given tenant, or null when no such row
        /// exists. Throws InvalidOperationException if the query yields more than one row.
        /// </summary>
        public DocTemplateEntry DocTemplate_Read(int tenantId, long id, NorneniaDBConnection dbCon = null, IDbTransaction dbTrn = null)
        {
            using (new NorneniaStopWatch(HierarchyModule.SwLog, "DataAccess.DocTemplate_Read"))
            {
                using (DBContext mainCtx = ConfigurationFileManager.CreateOrShareConnection(dbCon, dbTrn, false))
                {
                    using (NorneniaDBCommand cmd = mainCtx.Connection.CreateCommand(mainCtx.Transaction, IpDocTable.TableName))
                    {
                        // Both values are bound as parameters rather than written into the SQL.
                        // Requiring the tenant as well means an id that belongs to another tenant
                        // reads as null.
                        cmd.CommandText = cmdDocTemplateSelect
                            + " WHERE "
                                + IpDocTable.ID.Name + "=" + cmd.AddParameterIn(IpDocTable.ID, id)
                                + " AND " + IpDocTable.TENANT_ID.Name + "=" + cmd.AddParameterIn(IpDocTable.TENANT_ID, tenantId)
                                ;

                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            DocTemplateEntry e = null;
                            while (reader.Read())
                            {
                                // The assert only fires in debug builds, while the check below
                                // also throws in release builds. The exception message includes
                                // the full command text to aid diagnosis.
                                Debug.Assert(null == e); // Exactly one row must be found
                                if (null != e) // Exactly one row must be found
                                    throw new InvalidOperationException(string.Format("Document template entry(id={0:D}) found multiple times with commad '{1}'", id, cmd.CommandText));
                                e = ReadDocTemplateEntry(reader);
                            }
                            // Still null here when the reader returned no rows.
                            return e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches templates of one tenant, adding each optional filter only when it is given and
        /// joining all conditions with AND. For example, isDefault=true and ids={3,7} give
        /// "TENANT_ID=… AND IS_DEFAULT=… AND ID IN …". A null or empty ids array, or a null or
        /// empty templatePath, adds no condition.
        /// </summary>
        public List<DocTemplateEntry> DocTemplate_Find(int tenantId,
            bool? isDefault = null,
            long[] ids = null,
            string templatePath = null,
            NorneniaDBConnection dbCon = null, IDbTransaction dbTrn = null)
        {
            using (new NorneniaStopWatch(HierarchyModule.SwLog, "DataAccess.DocTemplate_Find(default=", isDefault, ids))
            {
                using (DBContext mainCtx = ConfigurationFileManager.CreateOrShareConnection(dbCon, dbTrn, false))
                {
                    using (NorneniaDBCommand cmd = mainCtx.Connection.CreateCommand(mainCtx.Transaction, IpDocTable.TableName))
                    {
                        List<string> conditions = new List<string>
                        {
                            IpDocTable.TENANT_ID.Name + "=" + cmd.AddParameterIn(IpDocTable.TENANT_ID, tenantId)
                        };
                        if (isDefault.HasValue)
                        {
                            conditions.Add(IpDocTable.IS_DEFAULT.Name + "=" + cmd.AddParameterIn(IpDocTable.IS_DEFAULT, isDefault.Value));
                        }

                        if (null != ids && ids.Any())
                        {
                            // The IN list comes from DBUtility.GetListConditionForIN for the
                            // current connection and transaction, instead of one bound parameter
                            // per id.
                            conditions.Add(IpDocTable.ID.Name + " IN " + wpcommon.DBUtility.GetListConditionForIN(mainCtx.Connection, mainCtx.Transaction, ids) + " ");
                        }

                        if (!string.IsNullOrEmpty(templatePath))
                        {
                            // Matches the stored relative path by exact equality, not as a prefix.
                            conditions.Add(IpDocTable.TEMPLATE_PATH.Name + "=" + cmd.AddParameterIn(IpDocTable.TEMPLATE_PATH, templatePath));
                        }

                        cmd.CommandText = (!conditions.Any()) ? cmdDocTemplateSelect
                            : cmdDocTemplateSelect + " WHERE " + string.Join(" AND ", conditions);
                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            // The result is an empty list, never null, when nothing matches.
                            List<DocTemplateEntry> lst = new List<DocTemplateEntry>();
                            while (reader.Read())
                            {
                                lst.Add(ReadDocTemplateEntry(reader));
                            }
                            return lst;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the name, description, icon, default flag, template path and document name of
        /// the row matching the entry's Id and TenantId. TenantId is used only as a condition, so
        /// this call cannot move a row to another tenant. Returns the same object that was passed
        /// in when at least one row changed, and null otherwise.
        /// </summary>
        public DocTemplateEntry DocTemplate_Update(DocTemplateEntry existingEntry,
            NorneniaDBConnection dbCon = null,
            IDbTransaction dbTrn = null)
        {
            // Both checks run before any timing or database work.
            if (null == existingEntry) { throw new ArgumentNullException(nameof(existingEntry)); }
            if (!existingEntry.Id.HasValue) { throw new ArgumentException("Entry id is not set", nameof(existingEntry)); }
            using (new NorneniaStopWatch(HierarchyModule.SwLog, "DataAccess.DocTemplate_Update(entry.id=", existingEntry.Id))
            {
                using (DBContext mainCtx = ConfigurationFileManager.CreateOrShareConnection(dbCon, dbTrn, false))
                {
                    using (NorneniaDBCommandBuilder.Update cmd = mainCtx.Connection.CreateUpdate(mainCtx.Transaction, IpDocTable.TableName))
                    {
                        cmd.AddCondition(IpDocTable.ID, "=", existingEntry.Id);
                        cmd.AddCondition(IpDocTable.TENANT_ID, "=", existingEntry.TenantId);
                        cmd.AddSet(IpDocTable.NAME, existingEntry.Name);
                        cmd.AddSet(IpDocTable.DESCRIPTION, existingEntry.Description);
                        cmd.AddSet(IpDocTable.ICON, existingEntry.Icon);
                        // The flag is stored as the integer 1 or 0.
                        cmd.AddSet(IpDocTable.IS_DEFAULT, existingEntry.IsDefault ? 1 : 0);
                        cmd.AddSet(IpDocTable.TEMPLATE_PATH, existingEntry.TemplatePath);
                        cmd.AddSet(IpDocTable.DOCUMENT_NAME, existingEntry.DocumentName);

                        // Commit is called only after a successful change. When no row matched,
                        // the context is disposed without a commit.
                        int numRows = cmd.Execute();
                        if (0 < numRows)
                        {
                            mainCtx.Commit();
                            return existingEntry;
                        }
                    }
                }
            }
            // Reached when no row matched the id and tenant.
            return null;
        }

        /// <summary>
        /// Deletes the template with the given id in the given tenant. Returns true only when a row
        /// was removed and committed, and false when nothing matched.
        /// </summary>
        public bool DocTemplate_Delete(int tenantId,
            long id,
            NorneniaDBConnection dbCon = null,
            IDbTransaction dbTrn = null)
        {
            using (new NorneniaStopWatch(HierarchyModule.SwLog, "DataAccess.DocTemplate_Delete(id=", id))
            {
                using (DBContext mainCtx = ConfigurationFileManager.CreateOrShareConnection(dbCon, dbTrn, false))
                {
                    using (NorneniaDBCommandBuilder.Delete cmd = mainCtx.Connection.CreateDelete(mainCtx.Transaction, IpDocTable.TableName))
                    {
                        cmd.AddCondition(IpDocTable.ID, "=", id);
                        // The tenant condition keeps a caller from deleting another tenant's
                        // template by id alone.
                        cmd.AddCondition(IpDocTable.TENANT_ID, "=", tenantId);

                        int numRows = cmd.Execute();
                        if (0 < numRows)
                        {
                            mainCtx.Commit();
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion Document templates

        /// <summary>
        /// OptionGroupOne has eight int-backed values, 0 through 7, and OptionGroupTwo below has
        /// six, 0 through 5. In each value the number in the name equals its value.
        /// </summary>
        private enum OptionGroupOne : int
        {
            OptionGroupOneValue0 = 0,
            OptionGroupOneValue1 = 1,
            OptionGroupOneValue2 = 2,
            OptionGroupOneValue3 = 3,
            OptionGroupOneValue4 = 4,
            OptionGroupOneValue5 = 5,
            OptionGroupOneValue6 = 6,
            OptionGroupOneValue7 = 7,
        }

        private enum OptionGroupTwo : int
        {
            OptionGroupTwoValue0 = 0,
            OptionGroupTwoValue1 = 1,
            OptionGroupTwoValue2 = 2,
            OptionGroupTwoValue3 = 3,
            OptionGroupTwoValue4 = 4,
            OptionGroupTwoValue5 = 5,
        }

        /// <summary>
        /// OptionGroupThree holds eighteen consecutive values, 0 through 17, and OptionGroupFour
        /// below holds twenty-two, 0 through 21. Both follow the same naming pattern as the groups
        /// above.
        /// </summary>
        private enum OptionGroupThree : int
        {
            OptionGroupThreeValue0 = 0,
            OptionGroupThreeValue1 = 1,
            OptionGroupThreeValue2 = 2,
            OptionGroupThreeValue3 = 3,
            OptionGroupThreeValue4 = 4,
            OptionGroupThreeValue5 = 5,
            OptionGroupThreeValue6 = 6,
            OptionGroupThreeValue7 = 7,
            OptionGroupThreeValue8 = 8,
            OptionGroupThreeValue9 = 9,
            OptionGroupThreeValue10 = 10,
            OptionGroupThreeValue11 = 11,
            OptionGroupThreeValue12 = 12,
            OptionGroupThreeValue13 = 13,
            OptionGroupThreeValue14 = 14,
            OptionGroupThreeValue15 = 15,
            OptionGroupThreeValue16 = 16,
            OptionGroupThreeValue17 = 17,
        }

        private enum OptionGroupFour : int
        {
            OptionGroupFourValue0 = 0,
            OptionGroupFourValue1 = 1,
            OptionGroupFourValue2 = 2,
            OptionGroupFourValue3 = 3,
            OptionGroupFourValue4 = 4,
            OptionGroupFourValue5 = 5,
            OptionGroupFourValue6 = 6,
            OptionGroupFourValue7 = 7,
            OptionGroupFourValue8 = 8,
            OptionGroupFourValue9 = 9,
            OptionGroupFourValue10 = 10,
            OptionGroupFourValue11 = 11,
            OptionGroupFourValue12 = 12,
            OptionGroupFourValue13 = 13,
            OptionGroupFourValue14 = 14,
            OptionGroupFourValue15 = 15,
            OptionGroupFourValue16 = 16,
            OptionGroupFourValue17 = 17,
            OptionGroupFourValue18 = 18,
            OptionGroupFourValue19 = 19,
            OptionGroupFourValue20 = 20,
            OptionGroupFourValue21 = 21,
        }
    }
}
