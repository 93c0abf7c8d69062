/*
 * Provides the database layer of a partial service class for element formats, folder child counts
 * and element types, share links and their permissions, user and group lookups, saved layouts,
 * reminders, a fulltext request queue and search forms. Table descriptors for format owners,
 * reminders, layouts and the fulltext queue are static and built once by StaticInit with a schema
 * prefix. Per-hierarchy folder table names come from the NorneniaWCF instance passed to the
 * constructor. Most methods build SQL text from placeholders returned by AddParameterIn, run it on
 * the caller's connection and transaction, and map rows through private Read helpers that put
 * defaults in place of null columns. Layout data is rewritten between a stored and an in-memory
 * tag form, and the queue methods open or share their own DBContext and commit it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using workplace.server.docdeskmodule;
using wpcommon;
using ip = inPoint.Fulltext.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    public partial class DataAccess
    {

        /// <summary>
        /// Static table descriptors shared by every instance. They stay null until StaticInit runs,
        /// so any method that touches them before then throws a NullReferenceException.
        /// </summary>
        private static IP_FORMAT_OWNER ipFormatOwner;
        private static IP_REMINDER ipReminder;
        private static IP_LAYOUT ipLayout;
        private static IP_FULLTEXT ipFulltext;
        /// <summary>
        /// Prefix joined straight to table names, so "app." gives "app.IP_LINK". It is also spliced
        /// into raw SQL for tables that have no descriptor here, such as IP_LINK, IP_RIGHT, IP_USER
        /// and IP_GROUPUSER.
        /// </summary>
        private static string schema;


        /// <summary>
        /// Source of the hierarchy-to-folder-table mapping that most folder queries here depend on.
        /// </summary>
        Nornenia.WCF.NorneniaWCF norneniaWCF;
        public DataAccess(Nornenia.WCF.NorneniaWCF norneniaWCF)
        {
            this.norneniaWCF = norneniaWCF;
        }

        /// <summary>
        /// Logger named after the declaring type. It records search form XML errors and the
        /// reminder count fallback branch.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Must run before any method works with formats, reminders, layouts or the fulltext queue.
        /// schema is concatenated without a separator, so it has to carry its own trailing dot;
        /// with "app." the layout descriptor is named "app.IP_LAYOUT".
        /// </summary>
        public static void StaticInit(NorneniaDBConnection dbConn, string schema)
        {
            DataAccess.schema = schema;
            ipFormatOwner = new IP_FORMAT_OWNER(schema + "IP_FORMAT_OWNER", dbConn);
            ipReminder = new IP_REMINDER(schema + "IP_REMINDER", dbConn);
            ipLayout = new IP_LAYOUT(schema + "IP_LAYOUT", dbConn);
            ipFulltext = new IP_FULLTEXT(schema + "IP_FULLTEXT", dbConn);
        }

        /// <summary>
        /// Indexing this map with an unknown hierarchy ID throws KeyNotFoundException. Most methods
        /// below index it directly, so the hierarchy ID must be one the service knows.
        /// </summary>
        private Dictionary<int, string> FolderTableNames { get { return norneniaWCF.FolderTableNames; } }

        /// <summary>
        /// Tenant-specific form of the map. It is used where an unknown hierarchy must raise a
        /// descriptive exception instead.
        /// </summary>
        private Dictionary<int, string> GetFolderTableNames(int tenantId)
        {
            return norneniaWCF.GetFolderTableNames(tenantId);
        }

        /// <summary>
        /// Full name of the share link permission table. ReadMultipleShareLinkPermissions uses it
        /// both as the FROM target and as the column qualifier.
        /// </summary>
        public string SharePermissonTableName()
        {
            return schema + "IP_LINKPERMISSION";
        }


        /// <summary>
        /// Column descriptors of the format owner table, referenced by field when building inserts,
        /// updates and filters.
        /// </summary>
        public class IP_FORMAT_OWNER : NorneniaDBTableInfo
        {
            public ColumnInfo ID;
            public ColumnInfo NAME;
            public ColumnInfo DATA;
            public ColumnInfo ELEMENT_TYPE;
            public ColumnInfo SITE_ID;
            public ColumnInfo HIERARCHY_ID;
            public ColumnInfo CREATED_BY;
            public ColumnInfo CREATED;
            public ColumnInfo MODIFIED_BY;
            public ColumnInfo MODIFIED;

            public IP_FORMAT_OWNER(string fullName, NorneniaDBConnection dbConn) : base(fullName, dbConn) { }
        }

        /// <summary>
        /// Column descriptors of the reminder table, used by the reminder insert, update, delete
        /// and filter builders.
        /// </summary>
        public class IP_REMINDER : NorneniaDBTableInfo
        {
            public ColumnInfo REMINDER_ID;
            public ColumnInfo CREATOR_ID;
            public ColumnInfo CREATION_DATE;
            public ColumnInfo REMINDER_DATE;
            public ColumnInfo REASON;
            public ColumnInfo PRIORITY;
            public ColumnInfo IS_CHECKED_MAIL;
            public ColumnInfo IS_CHECKED_TASK;
            public ColumnInfo IS_CHECKED_CALENDAR;
            public ColumnInfo OUTLOOK_TASK_ID;
            public ColumnInfo OUTLOOK_CALENDAR_ENTRY_ID;
            public ColumnInfo NOTIFICATION_MESSAGE_ID;
            public ColumnInfo LAST_MODIFIED_DATE;
            public ColumnInfo LAST_MODIFIED_USER_ID;
            public ColumnInfo ITEMURI;
            public ColumnInfo RECIPIENT_USER_ID;
            public ColumnInfo RECIPIENT_GROUP_ID;

            public IP_REMINDER(string fullName, NorneniaDBConnection dbConn) : base(fullName, dbConn) { }
        }

        /// <summary>
        /// Column descriptors of the layout table. In the updates below a row is matched by tenant,
        /// hierarchy, site, format, layout type, optionally user, and item URI.
        /// </summary>
        public class IP_LAYOUT : NorneniaDBTableInfo
        {
            public ColumnInfo ID;
            public ColumnInfo TENANT_ID;
            public ColumnInfo HIERARCHY_ID;
            public ColumnInfo SITE_ID;
            public ColumnInfo ITEMURI;
            public ColumnInfo FORMAT_ID;
            public ColumnInfo LAYOUT_TYPE;
            public ColumnInfo USER_ID;
            public ColumnInfo MODIFIED;
            public ColumnInfo MODIFIED_BY;
            public ColumnInfo DATA;
            public IP_LAYOUT(string fullName, NorneniaDBConnection dbConn) : base(fullName, dbConn) { }
        }

        /// <summary>
        /// Fulltext request queue table. Its columns are spelled out here with DbType, SQL type and
        /// length, so parameters created from them carry those types. FT_ITEMURI is a 900-character
        /// varchar, and ACTION_DATA is an nvarchar with int.MaxValue length and the only trailing
        /// flag set to true.
        /// </summary>
        public class IP_FULLTEXT : NorneniaDBTableInfo
        {
            #region ======== FIELDS ========


            public ColumnInfo ID = new ColumnInfo("ID", DbType.Int64, "bigint", LenType.Precision, 19, 0, false);
            public ColumnInfo TENANT_ID = new ColumnInfo("TENANT_ID", DbType.Int32, "int", LenType.Precision, 10, 0, false);
            public ColumnInfo STATUS = new ColumnInfo("STATUS", DbType.Int32, "int", LenType.Precision, 10, 0, false);
            public ColumnInfo FT_ITEMURI = new ColumnInfo("FT_ITEMURI", DbType.AnsiString, "varchar", LenType.Variable, 900, 0, false);
            public ColumnInfo ACTION = new ColumnInfo("ACTION", DbType.Int32, "int", LenType.Precision, 10, 0, false);
            public ColumnInfo ACTION_DATA = new ColumnInfo("ACTION_DATA", DbType.String, "nvarchar", LenType.Variable, int.MaxValue, 0, true);
            public ColumnInfo REQUEST_DATE = new ColumnInfo("REQUEST_DATE", DbType.DateTime, "datetime", LenType.Fixed, 23, 3, false);

            #endregion



            #region ======== CONSTRUCTION ========

            public IP_FULLTEXT(string fullName, NorneniaDBConnection dbConn) : base(fullName, dbConn) { }
            #endregion
        }

        #region ======== BUILD COMMANDS ========

        /// <summary>
        /// Binary values are sent with int.MaxValue as the parameter length instead of the
        /// descriptor's Len1; every other type uses Len1. BuildUpdateValue applies the same rule to
        /// SET values.
        /// </summary>
        private static void BuildInsertValue(NorneniaDBCommandBuilder.Insert cmd, ColumnInfo ci, object value)
        {
            int len = ci.Len1;
            if (ci.DataType == DbType.Binary) len = int.MaxValue;
            cmd.AddValue(ci.Name, ci.DataType, value, len);
        }

        /// <summary>
        /// Each call adds one more equality condition to the same command; the layout deletes call
        /// it several times per command.
        /// </summary>
        private static void BuildDeleteFilter(NorneniaDBCommandBuilder.Delete cmd, ColumnInfo ci, object value)
        {
            cmd.AddConditionEqual(ci.Name, ci.DataType, value, ci.Len1);
        }

        private static void BuildUpdateFilter(NorneniaDBCommandBuilder.Update cmd, ColumnInfo ci, object value)
        {
            cmd.AddConditionEqual(ci.Name, ci.DataType, value, ci.Len1);
        }

        private static void BuildUpdateValue(NorneniaDBCommandBuilder.Update cmd, ColumnInfo ci, object value)
        {
            int len = ci.Len1;
            if (ci.DataType == DbType.Binary) len = int.MaxValue;
            cmd.AddSet(ci.Name, ci.DataType, value, len);
        }
        #endregion

        /// <summary>
        /// Builds the single-format query without running it, so a caller can keep it and pass it
        /// to GetElementFormat for several lookups. The parameters are named ID and TENANT_ID, and
        /// GetElementFormat rebinds them by those names. ipFormatOwner.TableName is schema plus
        /// IP_FORMAT_OWNER, so it serves both as the column qualifier and as the FROM target.
        /// </summary>
        public NorneniaDBCommand BuildGetElementFormatCommand(NorneniaDBConnection con, int formatId, int tenantId)
        {
            NorneniaDBCommand selectCmd = con.CreateCommand((IDbTransaction)null);
            selectCmd.CommandText = string.Format("SELECT {0}.ID, {0}.NAME, {0}.DATA, {0}.ELEMENT_TYPE, {0}.SITE_ID, {0}.HIERARCHY_ID, {0}.CREATED_BY, {0}.CREATED, {0}.MODIFIED_BY, {0}.MODIFIED FROM {1}IP_FORMAT_OWNER WHERE {0}.ID={2} AND {0}.TENANT_ID={3}",
                ipFormatOwner.TableName,
                schema,
                selectCmd.AddParameterIn("ID", DbType.Int32, formatId),
                selectCmd.AddParameterIn("TENANT_ID", DbType.Int32, tenantId)
                );
            return selectCmd;
        }

        /// <summary>
        /// Returns the first matching format, or null when there is none. With no command passed
        /// in, it builds, runs and disposes its own. With a command from
        /// BuildGetElementFormatCommand, it only rebinds both parameters and runs it, and the
        /// caller keeps ownership and disposal.
        /// </summary>
        public ElementFormat GetElementFormat(NorneniaDBConnection con, int formatId, int tenantId, NorneniaDBCommand selectCmd = null)
        {
            if (selectCmd == null)
            {
                using (selectCmd = BuildGetElementFormatCommand(con, formatId, tenantId))
                {
                    using (IDataReader ir = selectCmd.ExecuteReader())
                    {
                        var lst = ReadMultipleElementFormat(ir);
                        return lst?.FirstOrDefault();
                    }
                }
            }
            // These names must match the ones created in BuildGetElementFormatCommand; a command
            // built another way without ID and TENANT_ID parameters cannot be reused here.
            selectCmd.SetParamValue("ID", formatId);
            selectCmd.SetParamValue("TENANT_ID", tenantId);
            using (IDataReader ir = selectCmd.ExecuteReader())
            {
                var lst = ReadMultipleElementFormat(ir);
                return lst?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Assigns formatId to the listed elements and queues fulltext requests in the same
        /// transaction. With explicitUris, one queue row is written per URI under the parent URI;
        /// without them, a single INSERT ... SELECT queues the children of the listed elements. The
        /// result is the affected-row count of the format update, which runs after the queue
        /// inserts. A null or empty ID list returns 0 without touching the database.
        /// </summary>
        public int SetElementFormatForElementsExact(bool addToFulltext, NorneniaDBConnection con, IDbTransaction trans, int tenant, int formatId, int hierarchyId, string parentItemUri, int[] elementIds, List<string> explicitUris = null)
        {
            if (elementIds == null || elementIds.Length == 0) return 0;

            using (NorneniaDBCommandBuilder.Update cmd = con.CreateUpdate(trans, FolderTableNames[hierarchyId]))
            {
                using (NorneniaDBCommand cmdMultiFT = con.CreateCommand(trans))
                {
                    // The IDs go into the statement as the literal IN list produced by
                    // GetListConditionForIN.
                    cmd.AddConditionString(string.Format("ID IN ({0})", DBUtility.GetListConditionForIN<int>(con, trans, elementIds)));
                    cmd.AddSet("ELEMENT_FORMAT_ID", formatId);
                    if (explicitUris != null)
                    {
                        // Makes the parent end with a separator so each explicit URI can be
                        // appended directly. If the separator is "/", the parent "4/12" becomes
                        // "4/12/" and the entry "30" is queued as "4/12/30".
                        if (!parentItemUri.EndsWith(@"/")) parentItemUri += Nornenia.API.ItemURI.HierarchyTree.separator;
                        // The parameters are created once with the parent URI as FT_ITEMURI, and
                        // the loop below only swaps that value per URI. Queue rows get STATUS 1,
                        // ACTION 1 and an empty ACTION_DATA.
                        cmdMultiFT.CommandText = string.Format(@"INSERT INTO {0} (TENANT_ID, FT_ITEMURI, STATUS, ACTION, ACTION_DATA, REQUEST_DATE ) VALUES ({1}, {2}, 1, 1, '', {3} )", ipFulltext.TableName, cmdMultiFT.AddParameterIn(ipFulltext.TENANT_ID, tenant), cmdMultiFT.AddParameterIn(ipFulltext.FT_ITEMURI, parentItemUri), cmdMultiFT.AddParameterIn(ipFulltext.REQUEST_DATE, DateTime.UtcNow));
                        // The statement is prepared only when more than five executions will reuse
                        // it.
                        if (explicitUris.Count > 5) cmdMultiFT.Prepare();
                        foreach (var authorItemUri in explicitUris)
                        {
                            cmdMultiFT.SetParamValue(ipFulltext.FT_ITEMURI.Name, parentItemUri + authorItemUri);
                            int ires = cmdMultiFT.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // The extra condition differs between Oracle and the other dialect, and
                        // between a parent URI with a trailing slash and one without.
                        string queryChild = null;
                        if (parentItemUri.EndsWith(@"/"))
                        {
                            queryChild = con.IsOracle ? @" AND INSTR(t.FT_ITEMURI, :1, 1, 2) = 1" : @" AND CHARINDEX(@1, t.FT_ITEMURI) = 1";
                        }
                        else
                        {
                            queryChild = con.IsOracle ? " AND INSTR(t.FT_ITEMURI, :1 || '/', 1) = 1" : " AND CHARINDEX(@1 + N'/', t.FT_ITEMURI) = 1";
                        }
                        // Children are selected by PARENT_ID from the element ID list. Each queued
                        // URI is the parent URI parameter joined by '/' to the child's ID.
                        cmdMultiFT.CommandText = string.Format(@"INSERT INTO {0} (TENANT_ID, FT_ITEMURI, STATUS, ACTION, ACTION_DATA, REQUEST_DATE) SELECT {3}, {4} || '/' || t.ID, 1, 1, '', {6} FROM {1} t WHERE t.PARENT_ID IN ({2}) {5}",
                            ipFulltext.TableName,
                            FolderTableNames[hierarchyId],
                            wpcommon.DBUtility.GetListConditionForIN<int>(con, trans, elementIds),
                            cmdMultiFT.AddParameterIn(ipFulltext.TENANT_ID, tenant),
                            cmdMultiFT.AddParameterIn(ipFulltext.FT_ITEMURI, parentItemUri),
                            queryChild,
                            cmdMultiFT.AddParameterIn(ipFulltext.REQUEST_DATE, DateTime.UtcNow)
                        );
                        int ires = cmdMultiFT.ExecuteNonQuery();
                    }

                    // The ELEMENT_FORMAT_ID update runs last, and its affected-row count is the
                    // method's result.
                    return cmd.Execute();
                }
            }
        }

        /// <summary>
        /// Resets every element of one site that uses currentFormatId back to format 0 and sets
        /// MODIFIED_BY to 1. When insertElasticSearch is true, the same statement batch also queues
        /// a fulltext row for every element of the site, built from the prefix and the element's
        /// ITEMURI. The SQL Server and other texts differ only in the UPDATE form and in string
        /// concatenation (+ against ||).
        /// </summary>
        public int SetElementFormatToDefault(bool insertElasticSearch, NorneniaDBConnection con, IDbTransaction trans, int currentFormatId, int hierarchyId, int tenant, string hierarchyItemUri, int siteId)
        {
            // Appends the site ID to the prefix, so "2/" with site 7 becomes "2/7", and each
            // queued URI is "2/7" followed by the element's ITEMURI.
            hierarchyItemUri += siteId;
            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                if (insertElasticSearch)
                {
                    if (con.IsMSSQL)
                    {

                        // The placeholders follow the argument order: {2} is the current format,
                        // {6} the default format 0 and {7} the site. The UPDATE therefore matches
                        // on the current format and writes 0.
                        cmd.CommandText = string.Format(
                            @"UPDATE t SET t.ELEMENT_FORMAT_ID = {6}, t.MODIFIED_BY = 1 FROM {0} t WHERE t.ELEMENT_FORMAT_ID = {2} AND t.SITE_ID = {7};
                              INSERT INTO {1} (TENANT_ID, FT_ITEMURI, STATUS, ACTION, ACTION_DATA, REQUEST_DATE) SELECT {3}, {4} + t.ITEMURI, 1, 1, N'', {5} FROM {0} t WHERE t.SITE_ID = {7};",
                            FolderTableNames[hierarchyId],
                            ipFulltext.TableName,
                            cmd.AddParameterIn("ELEMENT_FORMAT_ID", DbType.Int32, currentFormatId),
                            cmd.AddParameterIn(ipFulltext.TENANT_ID, tenant),
                            cmd.AddParameterIn(ipFulltext.FT_ITEMURI, hierarchyItemUri),
                            cmd.AddParameterIn(ipFulltext.REQUEST_DATE, DateTime.UtcNow),
                            cmd.AddParameterIn("DEFAULT_FORMAT_ID", DbType.Int32, 0),
                            cmd.AddParameterIn("SITE_ID", DbType.Int32, siteId));
                    }
                    else
                    {
                        cmd.CommandText = string.Format(
                            @"UPDATE {0} t SET t.ELEMENT_FORMAT_ID = {6}, t.MODIFIED_BY = 1 WHERE t.ELEMENT_FORMAT_ID = {2} AND t.SITE_ID = {7};
                              INSERT INTO {1} (TENANT_ID, FT_ITEMURI, STATUS, ACTION, ACTION_DATA, REQUEST_DATE) SELECT {3}, {4} || t.ITEMURI, 1, 1, N'', {5} FROM {0} t WHERE t.SITE_ID = {7};",
                            FolderTableNames[hierarchyId],
                            ipFulltext.TableName,
                            cmd.AddParameterIn("ELEMENT_FORMAT_ID", DbType.Int32, currentFormatId),
                            cmd.AddParameterIn(ipFulltext.TENANT_ID, tenant),
                            cmd.AddParameterIn(ipFulltext.FT_ITEMURI, hierarchyItemUri),
                            cmd.AddParameterIn(ipFulltext.REQUEST_DATE, DateTime.UtcNow),
                            cmd.AddParameterIn("DEFAULT_FORMAT_ID", DbType.Int32, 0),
                            cmd.AddParameterIn("SITE_ID", DbType.Int32, siteId));

                    }
                }
                else
                {
                    // Without queueing, only the UPDATE runs. Here {1} is the default 0 and {2}
                    // the current format, again by argument order.
                    cmd.CommandText = string.Format(
                        "UPDATE {0} SET ELEMENT_FORMAT_ID = {1}, MODIFIED_BY = 1 WHERE ELEMENT_FORMAT_ID = {2} AND SITE_ID = {3}",
                        FolderTableNames[hierarchyId],
                        cmd.AddParameterIn("DEFAULT_FORMAT_ID", DbType.Int32, 0),
                        cmd.AddParameterIn("ELEMENT_FORMAT_ID", DbType.Int32, currentFormatId),
                        cmd.AddParameterIn("SITE_ID", DbType.Int32, siteId));
                }
                // Returns the ExecuteNonQuery result of the whole command text.
                return cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Lists formats of one element type for a site, hierarchy and tenant, ordered by name.
        /// Only ID, NAME and ELEMENT_TYPE are read, so format data is not loaded.
        /// </summary>
        public List<ElementFormatInfo> GetElementFormatInfos(NorneniaDBConnection con, ElementType type, int siteId, int hierarchyId, int tenantId)
        {
            using (NorneniaDBCommand cmd = con.CreateCommand((IDbTransaction)null))
            {
                cmd.CommandText = string.Format("SELECT {0}.ID, {0}.NAME, {0}.ELEMENT_TYPE FROM {1}IP_FORMAT_OWNER WHERE {0}.ELEMENT_TYPE={2} AND {0}.SITE_ID={3} AND {0}.HIERARCHY_ID={4} AND {0}.TENANT_ID={5} ORDER BY {0}.NAME",
                    ipFormatOwner.TableName,
                    schema,
                    cmd.AddParameterIn("ELEMENT_TYPE", DbType.Int32, (int)type),
                    cmd.AddParameterIn("SITE_ID", DbType.Int32, siteId),
                    cmd.AddParameterIn("HIERARCHY_ID", DbType.Int32, hierarchyId),
                    cmd.AddParameterIn("TENANT_ID", DbType.Int32, tenantId)
                    );
                using (var reader = cmd.ExecuteReader())
                {
                    return ReadMultipleElementFormatInfo(reader);
                }
            }
        }

        /// <summary>
        /// Same listing for several types at once. The types are written into the IN list as their
        /// enum integers, while site, hierarchy and tenant stay parameters.
        /// </summary>
        public List<ElementFormatInfo> GetElementFormatInfos(NorneniaDBConnection con, HashSet<ElementType> types, int siteId, int hierarchyId, int tenantId)
        {
            using (NorneniaDBCommand cmd = con.CreateCommand((IDbTransaction)null))
            {
                cmd.CommandText = string.Format("SELECT {0}.ID, {0}.NAME, {0}.ELEMENT_TYPE FROM {1}IP_FORMAT_OWNER WHERE {0}.ELEMENT_TYPE in ({2}) AND {0}.SITE_ID={3} AND {0}.HIERARCHY_ID={4} AND {0}.TENANT_ID={5} ORDER BY {0}.NAME",
                    ipFormatOwner.TableName,
                    schema,
                    string.Join(",", types.Select(x => ((int)x)).ToList()),
                    cmd.AddParameterIn("SITE_ID", DbType.Int32, siteId),
                    cmd.AddParameterIn("HIERARCHY_ID", DbType.Int32, hierarchyId),
                    cmd.AddParameterIn("TENANT_ID", DbType.Int32, tenantId)
                    );
                using (var reader = cmd.ExecuteReader())
                {
                    return ReadMultipleElementFormatInfo(reader);
                }
            }
        }


        /// <summary>
        /// Maps each format ID to the set of hierarchy IDs read for it, skipping rows with a
        /// negative HIERARCHY_ID. As a static method it depends only on StaticInit having run.
        /// </summary>
        public static Dictionary<int, HashSet<int>> GetAllElementFormatIds(NorneniaDBConnection con)
        {
            using (var cmd = con.CreateCommand((IDbTransaction)null))
            {
                cmd.CommandText = string.Format("SELECT {0}.ID, {0}.HIERARCHY_ID FROM {1}IP_FORMAT_OWNER WHERE {0}.HIERARCHY_ID >= 0", ipFormatOwner.TableName, schema);
                using (var reader = cmd.ExecuteReader())
                {
                    return ReadElementFormatIds(reader);
                }
            }
        }

        /// <summary>
        /// Counts the direct children of element id, grouped by their format and type. The format
        /// name comes through a LEFT JOIN, so groups whose format has no owner row still appear.
        /// With listAllElementTypes false only groups of the given type are returned; true turns
        /// the type filter into 1=1.
        /// </summary>
        public List<ElementFormatInfoWithCount> GetElementFormatInfosForChildren(
            NorneniaDBConnection con, ElementType type, bool listAllElementTypes, int id, int hierarchyId, int siteId)
        {
            using (NorneniaDBCommand cmd = con.CreateCommand((IDbTransaction)null))
            {
                // The Oracle text filters on the children's own SITE_ID, while the SQL Server text
                // instead requires the parent row to belong to the site through EXISTS.
                if (con.IsOracle)
                {
                    // Sorts by the third selected column, t.NAME, referenced by position.
                    cmd.CommandText =
                        "SELECT x.FORMAT_ID, x.TYPE, t.NAME, x.ELEMENTS FROM (SELECT s.ELEMENT_FORMAT_ID FORMAT_ID, s.TYPE, COUNT(*) ELEMENTS FROM " +
                        FolderTableNames[hierarchyId] + " s WHERE s.PARENT_ID = " + cmd.AddParameterIn("PARENT_ID", DbType.Int32, id) +
                        " AND s.SITE_ID = " + cmd.AddParameterIn("SITE_ID", DbType.Int32, siteId) +
                        " GROUP BY s.ELEMENT_FORMAT_ID, s.TYPE) x LEFT JOIN " + ipFormatOwner.TableName +
                        " t ON t.ID = x.FORMAT_ID WHERE x.TYPE = " + cmd.AddParameterIn("ELEMENT_TYPE", DbType.Int32, (int)type)
                        + " OR " + (listAllElementTypes ? "1=1" : "1=0")
                        + " ORDER BY 3";
                }
                else if (con.IsMSSQL)
                {
                    cmd.CommandText =
                        "SELECT x.FORMAT_ID, x.TYPE, t.NAME, x.ELEMENTS FROM (SELECT s.ELEMENT_FORMAT_ID FORMAT_ID, s.TYPE, COUNT(*) ELEMENTS FROM " +
                        FolderTableNames[hierarchyId] + " s WHERE s.PARENT_ID = " + cmd.AddParameterIn("PARENT_ID", DbType.Int32, id) +
                        " AND EXISTS (SELECT 1 FROM " + FolderTableNames[hierarchyId] + " p WHERE p.ID = s.PARENT_ID AND p.SITE_ID = " + cmd.AddParameterIn("SITE_ID", DbType.Int32, siteId) +
                        ") GROUP BY s.ELEMENT_FORMAT_ID, s.TYPE) x LEFT JOIN " + ipFormatOwner.TableName +
                        " t ON t.ID = x.FORMAT_ID WHERE x.TYPE = " + cmd.AddParameterIn("ELEMENT_TYPE", DbType.Int32, (int)type)
                        + " OR " + (listAllElementTypes ? "1=1" : "1=0")
                        + " ORDER BY t.NAME";


                }

                // Rows for format ID 0 are captioned by
                // ReadMultipleElementFormatInfoWithElementCount rather than by the joined name.
                using (var reader = cmd.ExecuteReader())
                {
                    return ReadMultipleElementFormatInfoWithElementCount(reader);
                }

            }
        }

        /// <summary>
        /// Inserts a new format owner row, stores the generated key in elementFormat.Id and returns
        /// it, so the passed object is changed.
        /// </summary>
        public int InsertOwnerElementFormat(NorneniaDBConnection con, IDbTransaction trans, ElementFormat elementFormat)
        {
            using (NorneniaDBCommandBuilder.Insert cmd = con.CreateInsert(trans, ipFormatOwner.TableName))
            {
                cmd.AddValue(ipFormatOwner.NAME, elementFormat.Caption);
                cmd.AddValue(ipFormatOwner.DATA, elementFormat.Data);
                cmd.AddValue(ipFormatOwner.ELEMENT_TYPE, elementFormat.ElementType);
                cmd.AddValue(ipFormatOwner.SITE_ID, elementFormat.SiteId);
                cmd.AddValue(ipFormatOwner.HIERARCHY_ID, elementFormat.HierarchyId);
                cmd.AddValue(ipFormatOwner.CREATED_BY, elementFormat.CreatorId);
                cmd.AddValue(ipFormatOwner.CREATED, elementFormat.CreationDate);
                cmd.AddValue(ipFormatOwner.MODIFIED_BY, elementFormat.ModifiedId);
                cmd.AddValue(ipFormatOwner.MODIFIED, elementFormat.ModifiedDate);
                // Declares ID as the generated key; AutoKeyValue holds its value after Execute.
                cmd.SetAutoKeyParameter("ID", DbType.Int32, 0);
                int count = cmd.Execute();
                int val = Convert.ToInt32(cmd.AutoKeyValue);
                elementFormat.Id = val;
                return val;
            }
        }

        /// <summary>
        /// Only name, data and the modification fields change; element type, site, hierarchy and
        /// creator stay as inserted. The result is the affected-row count, which is 0 when the ID
        /// does not exist.
        /// </summary>
        public int ModifyOwnerElementFormat(NorneniaDBConnection con, IDbTransaction trans, ElementFormat elementFormat)
        {
            using (NorneniaDBCommandBuilder.Update cmd = con.CreateUpdate(trans, ipFormatOwner.TableName))
            {
                BuildUpdateFilter(cmd, ipFormatOwner.ID, elementFormat.Id);
                cmd.AddSet(ipFormatOwner.NAME, elementFormat.Caption);
                cmd.AddSet(ipFormatOwner.DATA, elementFormat.Data);
                cmd.AddSet(ipFormatOwner.MODIFIED_BY, elementFormat.ModifiedId);
                cmd.AddSet(ipFormatOwner.MODIFIED, elementFormat.ModifiedDate);
                return cmd.Execute();
            }
        }

        /// <summary>
        /// Touches only MODIFIED_BY and MODIFIED on the row with this ID.
        /// </summary>
        public int UpdateOwnerElementFormatDate(NorneniaDBConnection con, IDbTransaction trans, int id, int modifiedUser, DateTime modifiedDate)
        {
            using (NorneniaDBCommandBuilder.Update cmd = con.CreateUpdate(trans, ipFormatOwner.TableName))
            {
                BuildUpdateFilter(cmd, ipFormatOwner.ID, id);
                cmd.AddSet(ipFormatOwner.MODIFIED_BY, modifiedUser);
                cmd.AddSet(ipFormatOwner.MODIFIED, modifiedDate);
                return cmd.Execute();
            }
        }

        /// <summary>
        /// Deletes only the owner row. Layout rows with this FORMAT_ID are not removed here;
        /// Layout_DeleteAllFormatId removes those.
        /// </summary>
        public int DeleteOwnerElementFormat(NorneniaDBConnection con, IDbTransaction trans, int elementFormatId)
        {
            using (NorneniaDBCommandBuilder.Delete cmd = con.CreateDelete(trans, ipFormatOwner.TableName))
            {
                BuildDeleteFilter(cmd, ipFormatOwner.ID, elementFormatId);
                return cmd.Execute();
            }
        }

        /// <summary>
        /// Reads the format assigned to one folder, with three distinct errors. An unknown
        /// hierarchy for the tenant throws LowLevelException, and a missing row throws
        /// ElementNotFound. A value that cannot be converted, such as DBNull, is wrapped in an
        /// inPointException.
        /// </summary>
        public int GetFormatIdByFolderId(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int folderId, int tenantId)
        {
            string FolderTableName = "";
            if (!GetFolderTableNames(tenantId).TryGetValue(hierarchyId, out FolderTableName))
            {
                throw new inPointException(inPointStatus.LowLevelException, $"Unknown hierarchy id: {(hierarchyId)}");
            }

            using (var cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = string.Format("SELECT ELEMENT_FORMAT_ID FROM {0} WHERE ID = {1}", FolderTableName, cmd.AddParameterIn("ID", DbType.Int32, folderId));
                object folderInfoRetVal = cmd.ExecuteScalar();
                if (folderInfoRetVal == null)
                {
                    throw new inPointException(inPointStatus.ElementNotFound, $"Could not find folder with id {hierarchyId} and folderId {folderId}");
                }
                try
                {
                    return Convert.ToInt32(folderInfoRetVal);
                }
                catch (Exception ex)
                {
                    throw new inPointException("Given folderId does not exist in given hierarchy", ex, "Given folderId does not exist in given hierarchy");
                }
            }
        }

        /// <summary>
        /// Returns the ID of a format owner row for the hierarchy, built by CreateSelect with 1 as
        /// its second argument. It returns 0 when no value comes back.
        /// </summary>
        public int GetFormatIdByHierarchyId(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId)
        {
            using (var cmd = con.CreateSelect(trans, 1, "ID", ipFormatOwner.TableName, "HIERARCHY_ID", hierarchyId))
            {
                var scalar = cmd.ExecuteScalar();
                return ConvertValue<int>(scalar, 0);
            }
        }

        /// <summary>
        /// Returns true when the folders have at most one distinct ELEMENT_FORMAT_ID. Reading stops
        /// at the second distinct value and returns false, and no rows at all also give true.
        /// </summary>
        public bool CheckIfAllHaveTheSameEF(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, HashSet<int> folderIds)
        {
            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                bool first = true;
                cmd.CommandText = string.Format("SELECT DISTINCT ELEMENT_FORMAT_ID FROM {0} WHERE ID IN ({1})", FolderTableNames[hierarchyId], wpcommon.DBUtility.GetListConditionForIN(con, trans, folderIds.ToArray()));
                using (IDataReader ir = cmd.ExecuteReader())
                {
                    while (ir.Read())
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns permission rows for the given links. The parameter dictionary stays empty
        /// because the IDs are written into the IN list, and null or empty input returns an empty
        /// list without a query.
        /// </summary>
        public List<ShareLinkPermissionDataRow> GetShareLinkPermissions(NorneniaDBConnection con, IDbTransaction trans, int[] linkIds)
        {
            if (linkIds == null || linkIds.Length == 0) return new List<ShareLinkPermissionDataRow>();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            var query = string.Format("WHERE LINK_ID IN ({0})",
                DBUtility.GetListConditionForIN(con, trans, linkIds));
            return ReadMultipleShareLinkPermissions(con, trans, query, parameters);
        }

        public List<ShareLinkPermissionDataRow> GetShareLinkPermissions(NorneniaDBConnection con, IDbTransaction trans, int userId)
        {
            string query = (string.Format("JOIN {0}IP_LINK ON {0}IP_LINK.ID = {0}IP_LINKPERMISSION.LINK_ID WHERE {0}IP_LINK.USER_ID = @USER_ID", schema));
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@USER_ID", userId);
            return ReadMultipleShareLinkPermissions(con, trans, query, parameters);
        }

        /// <summary>
        /// Puts the fixed SELECT of group, user, right and link IDs in front of the given filter
        /// text, which may begin with a JOIN or a WHERE.
        /// </summary>
        private List<ShareLinkPermissionDataRow> ReadMultipleShareLinkPermissions(NorneniaDBConnection con, IDbTransaction trans, string filter, Dictionary<string, object> parameters)
        {
            List<ShareLinkPermissionDataRow> ret = new List<ShareLinkPermissionDataRow>();
            string query = string.Format("SELECT {0}.GROUP_ID, {0}.USER_ID, {0}.RIGHT_ID, {0}.LINK_ID FROM {0} {1}", SharePermissonTableName(), filter);
            using (var cmd = NorneniaDBCommandBuilder.SelectCommand(con, trans, query, parameters))
            {
                using (var ir = cmd.ExecuteReader())
                {
                    ret = ReadMultipleShareLinkPermissions(ir);
                }
            }
            return ret;
        }


        /// <summary>
        /// Lists the links a user created that have not yet expired, comparing EXPIRATION with the
        /// local DateTime.Now. Creator IDs below 1 return an empty list without a query.
        /// </summary>
        public List<ElementLink> GetShareLinksCreatedByUser(NorneniaDBConnection con, IDbTransaction trans, int creatorUserId)
        {
            List<ElementLink> ret = new List<ElementLink>();

            if (creatorUserId < 1) return ret;


            using (var cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = string.Format("SELECT ID, CREATOR_ID, URL, NAME, EXPIRATION, CREATED_ON FROM {0}IP_LINK WHERE CREATOR_ID={1} AND EXPIRATION >= {2}",
                    schema,
                    cmd.AddParameterIn("CREATOR_ID", DbType.Int32, creatorUserId),
                    cmd.AddParameterIn("EXPIRE_DATE", DbType.DateTime, DateTime.Now));
                using (var ir = cmd.ExecuteReader())
                {
                    ret = ReadMultibleElementLink(ir);
                }
            }
            return ret;
        }

        /// <summary>
        /// Same expiry rule for explicit link IDs; null or empty input returns an empty list.
        /// </summary>
        public List<ElementLink> GetShareLinks(NorneniaDBConnection con, IDbTransaction trans, int[] linkIds)
        {
            List<ElementLink> ret = new List<ElementLink>();
            if (linkIds == null || linkIds.Length == 0) return ret;

            using (var cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = string.Format("SELECT ID, CREATOR_ID, URL, NAME, EXPIRATION, CREATED_ON FROM {0}IP_LINK WHERE ID IN ({1}) AND EXPIRATION >= {2}",
                    schema,
                    DBUtility.GetListConditionForIN(con, trans, linkIds),
                    cmd.AddParameterIn("EXPIRE_DATE", DbType.DateTime, DateTime.Now));
                using (var ir = cmd.ExecuteReader())
                {
                    ret = ReadMultibleElementLink(ir);
                }
            }
            return ret;
        }

        /// <summary>
        /// contained is placed into the WHERE clause as SQL text inside parentheses, with no expiry
        /// filter added, so the caller supplies the whole condition.
        /// </summary>
        public List<ElementLink> GetShareLinks(NorneniaDBConnection con, IDbTransaction trans, string contained)
        {
            List<ElementLink> ret = new List<ElementLink>();
            string query = string.Format("SELECT ID, CREATOR_ID, URL, NAME, EXPIRATION, CREATED_ON FROM {0}IP_LINK WHERE ({1})", schema, contained);
            using (var cmd = con.CreateCommand(trans, query))
            {
                using (var ir = cmd.ExecuteReader())
                {
                    ret = ReadMultibleElementLink(ir);
                }
            }
            return ret;
        }

        #region ========= Permissions ========

        /// <summary>
        /// Builds a lookup from right ID to title and description out of IP_RIGHT. Null IDs become
        /// -1 and null texts become empty strings, and Dictionary.Add throws ArgumentException if
        /// an ID repeats.
        /// </summary>
        static public PermissionDescriptionDictionary GetPermissionDescriptions(NorneniaDBConnection con, IDbTransaction trans)
        {
            var descriptions = new Dictionary<int, Tuple<string, string>>();
            string readDescriptions = string.Format("SELECT ID, TITLE, DESCRIPTION FROM {0}IP_RIGHT", schema);
            using (var cmd = con.CreateCommand(trans, readDescriptions))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = ConvertValue(reader, 0, -1);
                        string title = ConvertValue(reader, 1, "");
                        string description = ConvertValue(reader, 2, "");
                        descriptions.Add(id, new Tuple<string, string>(title, description));
                    }
                }
            }

            return new PermissionDescriptionDictionary(descriptions);
        }




        /// <summary>
        /// Returns all folder ACLs except CreateExternalUser, followed by all document ACLs, as one
        /// array.
        /// </summary>
        public ObjectACL[] SiteAdminRights()
        {
            List<FolderAcl> folderAcls = FolderAcl.GetAllFolderAcls();

            return folderAcls.Where(fa => fa != FolderAcl.CreateExternalUser).Cast<ObjectACL>().Concat(DocumentAcl.GetAllDocumentAcls()).ToArray();
        }


        #region ========= Group Membership ========

        /// <summary>
        /// The world group counts as containing every user and is answered without a query. For any
        /// other group, an IP_GROUPUSER row for the pair means membership.
        /// </summary>
        public static bool IsUserInGroup(NorneniaDBConnection con, IDbTransaction trans, int userId, int groupId)
        {

            if (groupId == HierarchyModule.HierarchyModule.NorneniaWorldGroupId)
                return true;

            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {

                cmd.CommandText =
                    string.Format("SELECT IP_GROUPUSER.GROUP_ID FROM {0}IP_GROUPUSER WHERE USER_ID ={1} AND GROUP_ID = {2}",
                        schema,
                        cmd.AddParameterIn("USER_ID", DbType.Int32, userId),
                        cmd.AddParameterIn("GROUP_ID", DbType.Int32, groupId));
                if (cmd.ExecuteScalar() != null)
                    return true;
                return false;
            }
        }
        #endregion
        #endregion

        #region ====== User ========

        /// <summary>
        /// Looks for any element in the given hierarchy's table whose SITE_ID equals the user ID.
        /// Both null and DBNull count as no site.
        /// </summary>
        public bool HasUserMySite(int mySiteHierarchyId, NorneniaDBConnection con, IDbTransaction trans, int userId)
        {
            using (var cmd = con.CreateSelect(trans, 1, "ID", FolderTableNames[mySiteHierarchyId], "SITE_ID", userId))
            {
                object scalar = cmd.ExecuteScalar();
                if (scalar != DBNull.Value && scalar != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Maps user ID to a tuple of domain key, display name and lower-case account name. The
        /// domain key is the lower-case text after the last backslash of DOMAIN_NAME, joined by
        /// "##" to VC_LASTTIME, so "DOM\Area" with 42 gives "area##42"; a null domain gives an
        /// empty string. An empty display name falls back to the account name, and a repeated ID
        /// keeps the last row.
        /// </summary>
        public static Dictionary<int, Tuple<string, string, string>> GetUserIdNameDisplayNames(NorneniaDBConnection con, IDbTransaction trans)
        {


            var ret = new Dictionary<int, Tuple<string, string, string>>();
            using (var reader = con.ExecuteSelect(trans, string.Format("SELECT ID, ACCOUNT_NAME, DOMAIN_NAME, DISPLAY_NAME, VC_LASTTIME FROM {0}IP_USER", schema)))
            {
                while (reader.Read())
                {
                    int id = DBAccess.ReadNumeric(reader, 0, 0);
                    string name = reader.GetString(1).ToLowerInvariant();
                    var domainName = GetValue<string>(reader, 2, null);
                    var displayName = GetValue<string>(reader, 3, null);

                    var vcLastUpdate = ReadNumeric(reader, 4, 0);
                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = name;
                    }

                    if (domainName != null)
                    {
                        ret[id] = new Tuple<string, string, string>(domainName.Split('\\').Last().ToLowerInvariant() + "##" + vcLastUpdate, displayName, name);
                    }
                    else
                    {
                        ret[id] = new Tuple<string, string, string>(string.Empty, displayName, name);
                    }
                }
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// A null column becomes -1 in each of the four IDs.
        /// </summary>
        private static List<DataAccess.ShareLinkPermissionDataRow> ReadMultipleShareLinkPermissions(IDataReader reader)
        {
            List<DataAccess.ShareLinkPermissionDataRow> ret = new List<ShareLinkPermissionDataRow>();
            while (reader.Read())
            {
                ret.Add(new ShareLinkPermissionDataRow { GroupId = ConvertValue(reader, 0, -1), UserId = ConvertValue(reader, 1, -1), RightId = ConvertValue(reader, 2, -1), LinkId = ConvertValue(reader, 3, -1) });
            }
            return ret;
        }

        /// <summary>
        /// Null IDs become -1 and null texts become empty. Null dates become DateTime.MaxValue for
        /// both expiry and creation.
        /// </summary>
        private static List<ElementLink> ReadMultibleElementLink(IDataReader reader)
        {
            List<ElementLink> ret = new List<ElementLink>();

            while (reader.Read())
            {
                ElementLink link = new ElementLink()
                {
                    ID = ConvertValue(reader, 0, -1),
                    CreatorID = ConvertValue(reader, 1, -1),
                    Url = ConvertValue(reader, 2, string.Empty),
                    Name = ConvertValue(reader, 3, string.Empty),
                    Expiration = ConvertValue(reader, 4, DateTime.MaxValue),
                    CreatedOn = ConvertValue(reader, 5, DateTime.MaxValue),
                };
                ret.Add(link);
            }

            return ret;
        }


        /// <summary>
        /// Reads every row and keeps the binary value of the last one; no rows give an empty array.
        /// </summary>
        private byte[] ReadSingleBinaryElementData(IDataReader reader)
        {
            byte[] ret = new byte[0];
            while (reader.Read())
            {
                ret = ConvertValue(reader, 0, new byte[0]);
            }
            return ret;
        }
        /// <summary>
        /// Maps rows in the column order of BuildGetElementFormatCommand. A null creator or
        /// modifier becomes 1, null dates become the current UTC time, and every date is marked as
        /// UTC without conversion.
        /// </summary>
        private List<ElementFormat> ReadMultipleElementFormat(IDataReader reader)
        {
            List<ElementFormat> ret = new List<ElementFormat>();

            while (reader.Read())
            {
                ElementFormat ef = new ElementFormat()
                {
                    Id = ConvertValue(reader, 0, 0),
                    Caption = ConvertValue(reader, 1, string.Empty),
                    Data = ConvertValue(reader, 2, new byte[0]),
                    ElementType = (ElementType)ConvertValue(reader, 3, 0),
                    SiteId = ConvertValue(reader, 4, 0),
                    HierarchyId = ConvertValue(reader, 5, 0),
                    CreatorId = ConvertValue(reader, 6, 1),
                    CreationDate = DateTime.SpecifyKind(ConvertValue(reader, 7, DateTime.UtcNow), DateTimeKind.Utc),
                    ModifiedId = ConvertValue(reader, 8, 1),
                    ModifiedDate = DateTime.SpecifyKind(ConvertValue(reader, 9, DateTime.UtcNow), DateTimeKind.Utc),
                };
                ret.Add(ef);
            }
            return ret;
        }

        /// <summary>
        /// Expects ID, NAME and ELEMENT_TYPE in that order, as selected by both
        /// GetElementFormatInfos overloads.
        /// </summary>
        private List<ElementFormatInfo> ReadMultipleElementFormatInfo(IDataReader reader)
        {
            List<ElementFormatInfo> ret = new List<ElementFormatInfo>();

            while (reader.Read())
            {
                ElementFormatInfo ef = new ElementFormatInfo()
                {
                    FormatId = ConvertValue(reader, 0, 0),
                    Caption = ConvertValue(reader, 1, string.Empty),
                    ElementType = (ElementType)ConvertValue(reader, 2, 0)
                };
                ret.Add(ef);
            }
            return ret;
        }

        /// <summary>
        /// Groups hierarchy IDs per format ID. A repeated pair is kept once because the values are
        /// a HashSet.
        /// </summary>
        private static Dictionary<int, HashSet<int>> ReadElementFormatIds(IDataReader reader)
        {
            Dictionary<int, HashSet<int>> ret = new Dictionary<int, HashSet<int>>();
            while (reader.Read())
            {
                var id = ConvertValue(reader, 0, 0);
                var hierarchyId = ConvertValue(reader, 1, 0);

                if (!ret.ContainsKey(id))
                {
                    ret.Add(id, new HashSet<int>());
                }

                ret[id].Add(hierarchyId);
            }
            return ret;
        }

        /// <summary>
        /// Expects format ID, type, name and count columns. Format 0 is always captioned
        /// "&lt;Default&gt;", and any other format without a name gets an empty caption.
        /// </summary>
        private List<ElementFormatInfoWithCount> ReadMultipleElementFormatInfoWithElementCount(IDataReader reader)
        {
            List<ElementFormatInfoWithCount> ret = new List<ElementFormatInfoWithCount>();

            while (reader.Read())
            {
                int id = ConvertValue(reader, 0, 0);
                ElementType elementType = (ElementType)ConvertValue(reader, 1, 0);
                string caption = id == 0 ? "<Default>" : ConvertValue(reader, 2, "");
                int elementCount = ConvertValue(reader, 3, 0);
                ElementFormatInfoWithCount ef = new ElementFormatInfoWithCount() { FormatId = id, Caption = caption, ElementType = elementType, Count = elementCount };
                ret.Add(ef);
            }
            return ret;
        }

        /// <summary>
        /// Concatenates column 2 of all rows with the latest row first, so rows "a" then "b" give
        /// "b' ORed with a".
        /// </summary>
        private string ReadSingleWhereClauseElementFromat(IDataReader reader)
        {
            string clause = "";
            while (reader.Read())
            {
                clause = ConvertValue(reader, 2, string.Empty) + (clause == "" ? "" : "' ORed with ") + clause;
            }
            return clause;
        }


        /// <summary>
        /// Returns child counts keyed by element ID. For a root folder it counts the direct
        /// children of each listed item. Otherwise it looks one level deeper and counts the
        /// children of each child of a listed item, skipping children that are themselves in the
        /// list. With items [10], where 10 has child 11 holding three elements, the result is {11:
        /// 3}. Elements with no children are absent, and mailbox only supplies the hierarchy.
        /// </summary>
        public Dictionary<int, int> GetMailBoxChildCount(SiteItem mailbox, NorneniaDBConnection con, int[] itemIds, bool isRootFolder)
        {
            Dictionary<int, int> ret = new Dictionary<int, int>();
            if (itemIds == null || itemIds.Length == 0) return ret;
            // The IDs are written as a literal list into both places where {1} appears.
            string where = wpcommon.DBUtility.GetListConditionForIN<int>(con, (IDbTransaction)null, itemIds);
            string query = FolderTableNames[mailbox.HierarchyId];
            string countQuery = "";

            if (isRootFolder)
            {
                countQuery = string.Format("SELECT {0}.PARENT_ID, COUNT(*) elements FROM {0} WHERE {0}.PARENT_ID IN ({1}) GROUP BY {0}.PARENT_ID", query, where);
            }
            else
            {
                countQuery = string.Format(
                  "SELECT counts.ID, count(counts.child_id) elements FROM " +
                  "(SELECT par.ID, chi.ID as child_id " +
                  "FROM {0} par JOIN {0} chi " +
                  "ON chi.PARENT_ID = par.ID AND par.PARENT_ID IN ({1})) as counts " +
                  "WHERE counts.ID NOT IN ({1}) " +
                  "GROUP BY counts.ID", query, where);
            }

            using (var cmd = con.CreateCommand((IDbTransaction)null, countQuery))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = ConvertValue(reader, 0, 0);
                        int count = ConvertValue(reader, 1, 0);
                        ret[id] = count;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns counts keyed "hierarchy/parent", so element 17 in hierarchy 4 with three
        /// children gives "4/17" → 3. Parents without children are absent, and a PARENT_ID of 0 is
        /// skipped.
        /// </summary>
        public Dictionary<string, int> GetElementChildCount(NorneniaDBConnection con, IDbTransaction trans, int[] elementIds, int hierarchyId)
        {
            Dictionary<string, int> ret = new Dictionary<string, int>();
            if (elementIds == null || elementIds.Length == 0) return ret;
            var query = string.Format(
                "SELECT PARENT_ID, COUNT(*) count FROM {0} WHERE PARENT_ID IN ({1}) GROUP BY PARENT_ID",
                FolderTableNames[hierarchyId],
                wpcommon.DBUtility.GetListConditionForIN<int>(con, trans, elementIds));

            using (var cmd = con.CreateCommand(trans, query))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = ConvertValue(reader, 0, 0);
                        int count = ConvertValue(reader, 1, 0);
                        if (id != 0)
                        {
                            ret.Add(string.Format("{0}/{1}", hierarchyId, id), count);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// elementId is an int and enters the statement as its decimal text. GROUP BY yields no row
        /// when the element has no children, so ExecuteScalar returns null and the fallback 0 is
        /// returned.
        /// </summary>
        public int GetElementChildCount(NorneniaDBConnection con, IDbTransaction trans, int elementId, int hierarchyId)
        {
            var query = string.Format(
                "SELECT COUNT(*) count FROM {0} WHERE PARENT_ID = {1} GROUP BY PARENT_ID",
                FolderTableNames[hierarchyId],
                elementId);
            using (var cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = query;
                return ConvertValue<int>(cmd.ExecuteScalar(), 0);
            }
        }


        /// <summary>
        /// Lists every element of the site with the given type whose format differs from
        /// newFormatId, at any depth.
        /// </summary>
        public List<int> GetChildElementIdsRootForEfUpdate(NorneniaDBConnection con, IDbTransaction trans, int siteId, int hierarchyId, ElementType elementType, int newFormatId)
        {
            List<int> ret = new List<int>();

            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = string.Format(
                @"SELECT ID FROM {0} WHERE SITE_ID = {1} AND ELEMENT_FORMAT_ID != {2} and TYPE = {3}",
                FolderTableNames[hierarchyId],
                cmd.AddParameterIn("SITE_ID", DbType.Int32, siteId),
                cmd.AddParameterIn("ELEMENT_FORMAT_ID", DbType.Int32, newFormatId),
                cmd.AddParameterIn("TYPE", DbType.Int32, (int)elementType));

                using (IDataReader ir = cmd.ExecuteReader())
                {
                    while (ir.Read())
                    {
                        ret.Add(ConvertValue(ir, 0, -1));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Same selection, limited to the direct children of one element.
        /// </summary>
        public List<int> GetChildElementIdsForEfUpdate(NorneniaDBConnection con, IDbTransaction trans, int elementId, int hierarchyId, ElementType elementType, int newFormatId)
        {
            List<int> ret = new List<int>();

            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = string.Format(
                @"SELECT ID FROM {0} WHERE PARENT_ID = {1} AND ELEMENT_FORMAT_ID != {2} and TYPE = {3}",
                FolderTableNames[hierarchyId],
                cmd.AddParameterIn("PARENT_ID", DbType.Int32, elementId),
                cmd.AddParameterIn("ELEMENT_FORMAT_ID", DbType.Int32, newFormatId),
                cmd.AddParameterIn("TYPE", DbType.Int32, (int)elementType));
                using (IDataReader ir = cmd.ExecuteReader())
                {
                    while (ir.Read())
                    {
                        ret.Add(ConvertValue(ir, 0, -1));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns each prefix of the path that ends before a separator, plus the full path, so
        /// "a/b/c" gives "a", "a/b", "a/b/c". A separator at index 0 ends the scan at once, so
        /// "/a/b" gives only "/a/b".
        /// </summary>
        internal static List<string> SplitPath(string fullPath, string separator = "/")
        {
            List<string> ret = new List<string>();

            var split = fullPath.IndexOf(separator);
            while (split > 0)
            {
                ret.Add(fullPath.Substring(0, split));
                split = fullPath.IndexOf(separator, split + separator.Length);
            }
            ret.Add(fullPath);
            return ret;
        }

        /// <summary>
        /// Returns true when sub or any of its SplitPath prefixes is in parentCand. With {"5/1"},
        /// "5/1/9" matches and "5/10" does not.
        /// </summary>
        static internal bool ContainsAncestorUri(string sub, HashSet<string> parentCand)
        {
            foreach (var path in SplitPath(sub, Nornenia.API.ItemURI.HierarchyTree.separator))
            {
                if (parentCand.Contains(path)) return true;
            }
            return false;
        }

        /// <summary>
        /// Collects element IDs below elementId for a format update, plus a reduced list of their
        /// item URIs. Rows already on newFormatId are excluded, and the recursion does not descend
        /// through them. A URI is kept only when neither it nor any of its prefixes was kept
        /// before, so a kept "5/1" makes a later "5/1/9" be left out. Which rows are reached
        /// depends on the branch below.
        /// </summary>
        public void GetChildElementIdsRecursiveForEfUpdate(NorneniaDBConnection con, IDbTransaction trans, int elementId, int hierarchyId, ElementType elementType, int newFormatId, out List<int> ids, out List<string> partUri, bool fullSite = false)
        {
            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {

                // The three placeholders are created once and spliced into whichever dialect's
                // text is chosen.
                string parent_id = string.Format("{0}", cmd.AddParameterIn("PARENT_ID", DbType.Int32, elementId));
                string element_type = string.Format("{0}", cmd.AddParameterIn("TYPE", DbType.Int32, (int)elementType));
                string format_id = string.Format("{0}", cmd.AddParameterIn("ELEMENT_FORMAT_ID", DbType.Int32, newFormatId));
                ids = new List<int>();
                HashSet<string> parent = new HashSet<string>();
                // SQL Server uses a recursive CTE that returns the collected rows themselves. With
                // fullSite false, the type filter applies only to the first level and deeper
                // levels take every type. With fullSite true, the first level takes every type and
                // the filter applies to deeper levels.
                if (con.IsMSSQL)
                {
                    cmd.CommandText = string.Format(
                    @"with RecTreeView as
                    (SELECT ID, PARENT_ID, ELEMENT_FORMAT_ID, ITEMURI, TYPE FROM {0} WHERE PARENT_ID = {1} AND ELEMENT_FORMAT_ID != {3}{2}
                    union all
                    SELECT t.ID, t.PARENT_ID, t.ELEMENT_FORMAT_ID, t.ITEMURI, t.TYPE FROM RecTreeView r INNER join {0} t on t.PARENT_ID = r.id AND t.ELEMENT_FORMAT_ID != {3}{4})
                    select ID, PARENT_ID, ELEMENT_FORMAT_ID, ITEMURI, TYPE from RecTreeView;",
                    FolderTableNames[hierarchyId], parent_id, fullSite ? "" : (" AND TYPE = " + element_type), format_id, fullSite ? (" AND t.TYPE = " + element_type) : "");
                }
                else
                {
                    // This branch collects IDs recursively with the type filter on every level and
                    // ignores fullSite. The outer query then returns the rows whose PARENT_ID is
                    // one of those IDs.
                    cmd.CommandText = string.Format(
              @"SELECT ID, PARENT_ID, ELEMENT_FORMAT_ID, ITEMURI, TYPE FROM {0} WHERE PARENT_ID IN (SELECT * FROM (
                    with RecTreeView(ID, PARENT_ID) as
                    (SELECT ID, PARENT_ID, 1 as lvl FROM {0} WHERE PARENT_ID = {1} AND ELEMENT_FORMAT_ID != {3} AND TYPE = {2} union all
                    SELECT t.ID, t.PARENT_ID, lvl + 1 as lvl FROM RecTreeView r INNER join {0} t on t.PARENT_ID = r.id AND t.ELEMENT_FORMAT_ID != {3} AND t.TYPE = {2}) SELECT ID from RecTreeView) x)",
                    FolderTableNames[hierarchyId], parent_id, element_type, format_id);
                }

                using (IDataReader ir = cmd.ExecuteReader())
                {
                    while (ir.Read())
                    {

                        int id = ConvertValue(ir, 0, -1);
                        int parentId = ConvertValue(ir, 1, -1);

                        // Column 3 is ITEMURI, and a null value becomes empty.
                        string path = ConvertValue(ir, 3, "");
                        ids.Add(id);
                        if (!ContainsAncestorUri(path, parent))
                        {
                            parent.Add(path);
                        }
                    }
                }
                // The kept URIs are returned as a list in HashSet enumeration order, which has no
                // guaranteed order.
                partUri = parent.ToList();
            }
        }

        /// <summary>
        /// Reads the TYPE of one element; an absent value falls back to 0 before the cast.
        /// </summary>
        public ElementType GetElementTypeForItemUri(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int elementId)
        {
            using (var cmd = con.CreateSelect(trans, 1, "TYPE", FolderTableNames[hierarchyId], "ID", elementId))
            {
                return (ElementType)ConvertValue(cmd.ExecuteScalar(), 0);
            }
        }

        /// <summary>
        /// Takes (hierarchy ID, element ID) pairs and returns each found element with its type.
        /// Pairs are grouped by hierarchy, and one SELECT per hierarchy is joined with UNION.
        /// [(1,5),(1,7),(2,5)] becomes a select on hierarchy 1's table with IN (5,7) united with
        /// one on hierarchy 2's table with IN (5). IDs that are not found are absent from the
        /// result.
        /// </summary>
        public List<ElementManager.ElementIdWithType> GetElementTypesFromElementIds(NorneniaDBConnection con, IDbTransaction trans, List<Tuple<int, int>> elementIds)
        {
            List<ElementManager.ElementIdWithType> ret = new List<ElementManager.ElementIdWithType>();

            if (elementIds == null || elementIds.Count < 1) return ret;
            Dictionary<int, List<int>> transformed = new Dictionary<int, List<int>>();
            foreach (var item in elementIds)
            {
                if (transformed.ContainsKey(item.Item1))
                {
                    transformed[item.Item1].Add(item.Item2);
                }
                else
                {
                    transformed.Add(item.Item1, new List<int>() { item.Item2 });
                }
            }
            StringBuilder sb = new StringBuilder();
            string query = string.Empty;
            // first stays false until the first SELECT is written, so UNION appears only between
            // selects.
            bool first = false;
            foreach (var hierarchyId in transformed)
            {
                if (first)
                {
                    query += " UNION ";
                }

                // Drops repeated IDs while keeping first-seen order.
                var sorted = hierarchyId.Value.Distinct().ToList();
                for (int i = 0; i < sorted.Count; i++)
                {
                    if (i != 0) sb.Append(",");
                    sb.Append(sorted[i]);
                }
                // The hierarchy ID is written as a constant column so each row can be traced back
                // to its table.
                query += string.Format("SELECT {0} hierarchyId, ID, TYPE FROM {1} WHERE ID IN ({2})", hierarchyId.Key, FolderTableNames[hierarchyId.Key], sb.ToString());
                first = true;
                // The builder is reused for the next hierarchy's ID list.
                sb.Clear();
            }

            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = query;
                using (IDataReader ir = cmd.ExecuteReader())
                {
                    while (ir.Read())
                    {
                        int id = ConvertValue(ir, 1, 0);
                        int hierarchyId = ConvertValue(ir, 0, 0);
                        ElementType type = (ElementType)ConvertValue(ir, 2, 0);
                        ret.Add(new ElementManager.ElementIdWithType(id, hierarchyId, type));
                    }
                }
            }
            return ret;
        }

        #region layout

        /// <summary>
        /// Saves a default layout, storing Data with &lt;CFinalContainer&gt; in place of
        /// &lt;CLoadingManager&gt;, the reverse of ReadSingleLayout. It first tries an update and
        /// inserts when nothing matched. Only when an existing row was updated does it delete the
        /// Custom and DefaultUserOverride rows for the same tenant, hierarchy, site and format; a
        /// fresh insert leaves them.
        /// </summary>
        public void Layout_SaveAsDefault(NorneniaDBConnection con, IDbTransaction trans, Layout layout)
        {
            layout.Data = layout.Data.Replace("<CLoadingManager>", "<CFinalContainer>");

            if (Layout_Update(con, trans, layout) == 0)
            {
                Layout_Insert(con, trans, layout);
            }
            else
            {
                using (NorneniaDBCommandBuilder.Delete cmd = con.CreateDelete(trans, ipLayout.TableName))
                {
                    BuildDeleteFilter(cmd, ipLayout.TENANT_ID, layout.TenantId);
                    BuildDeleteFilter(cmd, ipLayout.HIERARCHY_ID, layout.HierarchyId);
                    BuildDeleteFilter(cmd, ipLayout.SITE_ID, layout.SiteId);
                    BuildDeleteFilter(cmd, ipLayout.FORMAT_ID, layout.FormatId);
                    // The two layout types are written as integer literals from the enum.
                    cmd.AddConditionString(string.Format("LAYOUT_TYPE in ({0}, {1})", (int)LayoutType.Custom, (int)LayoutType.DefaultUserOverride));
                    int count = cmd.Execute();
                }
            }
        }

        /// <summary>
        /// Same flow for a user's layout, with the update matched on the given userId. After an
        /// update it deletes the Custom rows of layout.UserId for the same tenant, hierarchy, site
        /// and format.
        /// </summary>
        public void Layout_SaveAsDefaultUser(NorneniaDBConnection con, IDbTransaction trans, Layout layout, int userId)
        {
            layout.Data = layout.Data.Replace("<CLoadingManager>", "<CFinalContainer>");

            if (Layout_Update(con, trans, layout, userId) == 0)
            {
                Layout_Insert(con, trans, layout);
            }
            else
            {
                using (NorneniaDBCommandBuilder.Delete cmd = con.CreateDelete(trans, ipLayout.TableName))
                {
                    BuildDeleteFilter(cmd, ipLayout.TENANT_ID, layout.TenantId);
                    BuildDeleteFilter(cmd, ipLayout.HIERARCHY_ID, layout.HierarchyId);
                    BuildDeleteFilter(cmd, ipLayout.SITE_ID, layout.SiteId);
                    BuildDeleteFilter(cmd, ipLayout.FORMAT_ID, layout.FormatId);
                    BuildDeleteFilter(cmd, ipLayout.USER_ID, layout.UserId);
                    BuildDeleteFilter(cmd, ipLayout.LAYOUT_TYPE, LayoutType.Custom);
                    int count = cmd.Execute();
                }
            }
        }

        /// <summary>
        /// Update-or-insert for a user's layout, without deleting any other rows.
        /// </summary>
        public void Layout_CreateOrUpdateUser(NorneniaDBConnection con, IDbTransaction trans, Layout layout, int userId)
        {
            layout.Data = layout.Data.Replace("<CLoadingManager>", "<CFinalContainer>");

            if (Layout_Update(con, trans, layout, userId) == 0)
            {
                Layout_Insert(con, trans, layout);
            }
        }

        /// <summary>
        /// Sets MODIFIED, MODIFIED_BY and DATA on rows matching tenant, hierarchy, site, user,
        /// type, format and item URI. A null or empty ItemUri matches rows whose ITEMURI is null or
        /// empty, which is how Layout_Insert stores it. The returned count decides whether callers
        /// insert.
        /// </summary>
        private int Layout_Update(NorneniaDBConnection con, IDbTransaction trans, Layout layout, int userId)
        {
            using (NorneniaDBCommandBuilder.Update cmd = con.CreateUpdate(trans, ipLayout.TableName))
            {
                BuildUpdateFilter(cmd, ipLayout.TENANT_ID, layout.TenantId);
                BuildUpdateFilter(cmd, ipLayout.HIERARCHY_ID, layout.HierarchyId);
                BuildUpdateFilter(cmd, ipLayout.SITE_ID, layout.SiteId);
                BuildUpdateFilter(cmd, ipLayout.USER_ID, userId);
                BuildUpdateFilter(cmd, ipLayout.LAYOUT_TYPE, layout.Type);
                BuildUpdateFilter(cmd, ipLayout.FORMAT_ID, layout.FormatId);

                if (!string.IsNullOrEmpty(layout.ItemUri))
                    BuildUpdateFilter(cmd, ipLayout.ITEMURI, layout.ItemUri);
                else
                    cmd.AddConditionString("( ITEMURI is null or ITEMURI = '')");

                cmd.AddSet(ipLayout.MODIFIED, layout.Modified);
                cmd.AddSet(ipLayout.MODIFIED_BY, layout.ModifiedBy);
                cmd.AddSet(ipLayout.DATA, layout.Data);

                return cmd.Execute();
            }
        }

        /// <summary>
        /// Same match without the user column, so it updates matching rows of any user.
        /// </summary>
        private int Layout_Update(NorneniaDBConnection con, IDbTransaction trans, Layout layout)
        {
            using (NorneniaDBCommandBuilder.Update cmd = con.CreateUpdate(trans, ipLayout.TableName))
            {
                BuildUpdateFilter(cmd, ipLayout.TENANT_ID, layout.TenantId);
                BuildUpdateFilter(cmd, ipLayout.HIERARCHY_ID, layout.HierarchyId);
                BuildUpdateFilter(cmd, ipLayout.SITE_ID, layout.SiteId);
                BuildUpdateFilter(cmd, ipLayout.FORMAT_ID, layout.FormatId);
                BuildUpdateFilter(cmd, ipLayout.LAYOUT_TYPE, layout.Type);

                if (!string.IsNullOrEmpty(layout.ItemUri))
                    BuildUpdateFilter(cmd, ipLayout.ITEMURI, layout.ItemUri);
                else
                    cmd.AddConditionString("( ITEMURI is null or ITEMURI = '')");

                cmd.AddSet(ipLayout.MODIFIED, layout.Modified);
                cmd.AddSet(ipLayout.MODIFIED_BY, layout.ModifiedBy);
                cmd.AddSet(ipLayout.DATA, layout.Data);

                return cmd.Execute();
            }
        }

        /// <summary>
        /// Stores null for an empty ItemUri, so the Layout_Update overloads find the row again
        /// through their null-or-empty condition.
        /// </summary>
        private void Layout_Insert(NorneniaDBConnection con, IDbTransaction trans, Layout layout)
        {
            using (NorneniaDBCommandBuilder.Insert cmd = con.CreateInsert(trans, ipLayout.TableName))
            {
                cmd.AddValue(ipLayout.TENANT_ID, layout.TenantId);
                cmd.AddValue(ipLayout.HIERARCHY_ID, layout.HierarchyId);
                cmd.AddValue(ipLayout.SITE_ID, layout.SiteId);
                cmd.AddValue(ipLayout.ITEMURI, (!string.IsNullOrEmpty(layout.ItemUri) ? layout.ItemUri : null));
                cmd.AddValue(ipLayout.FORMAT_ID, layout.FormatId);
                cmd.AddValue(ipLayout.LAYOUT_TYPE, layout.Type);
                cmd.AddValue(ipLayout.USER_ID, layout.UserId);
                cmd.AddValue(ipLayout.MODIFIED, layout.Modified);
                cmd.AddValue(ipLayout.MODIFIED_BY, layout.ModifiedBy);
                cmd.AddValue(ipLayout.DATA, layout.Data);

                cmd.Execute();
            }
        }

        /// <summary>
        /// Loads the layout for a folder. The folder's row in the hierarchy table supplies SITE_ID
        /// and ELEMENT_FORMAT_ID, which must match the layout's site and format. A Custom row
        /// counts only for the given user, while DefaultUserOverride and Default rows count for
        /// everyone.
        /// </summary>
        public Layout Layout_GetForItemUri(NorneniaDBConnection con, IDbTransaction trans, int tenantId, int hierarchyId, int folderId, string itemUri, int userId)
        {
            using (var cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = string.Format("SELECT {0}.ID, {0}.TENANT_ID, {0}.HIERARCHY_ID, {0}.SITE_ID, {0}.ITEMURI, {0}.FORMAT_ID, {0}.LAYOUT_TYPE, {0}.USER_ID, {0}.MODIFIED, {0}.MODIFIED_BY, {0}.DATA " +
                    " FROM {0} JOIN {1} f ON f.SITE_ID = {0}.SITE_ID AND f.ELEMENT_FORMAT_ID = {0}.FORMAT_ID WHERE {0}.TENANT_ID = {2} AND {0}.HIERARCHY_ID = {3} AND f.ID = {4} AND {0}.ITEMURI = {5} AND (({0}.LAYOUT_TYPE = {6} AND {0}.USER_ID = {7}) OR {0}.LAYOUT_TYPE IN ({8}, {9}))",
                    ipLayout.TableName, FolderTableNames[hierarchyId], cmd.AddParameterIn("TENANT_ID", ipLayout.TENANT_ID, tenantId), cmd.AddParameterIn("HIERARCHY_ID", ipLayout.HIERARCHY_ID, hierarchyId), cmd.AddParameterIn("GET_FOLDERID", DbType.Int32, folderId), cmd.AddParameterIn("GET_ITEMURI", ipLayout.ITEMURI, itemUri), (int)LayoutType.Custom, cmd.AddParameterIn("CURRENT_USER_ID", ipLayout.USER_ID, userId), (int)LayoutType.DefaultUserOverride, (int)LayoutType.Default);

                // Only the first row read is returned; when nothing matches, the result is null.
                using (IDataReader ir = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (ir.Read())
                    {
                        return ReadSingleLayout(ir);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Same layout type rules without the folder join, so rows of any site and format with this
        /// item URI qualify.
        /// </summary>
        public Layout Layout_GetForHierarchyId(NorneniaDBConnection con, IDbTransaction trans, int tenantId, int hierarchyId, string itemUri, int userId)
        {
            using (var cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = string.Format("SELECT {0}.ID, {0}.TENANT_ID, {0}.HIERARCHY_ID, {0}.SITE_ID, {0}.ITEMURI, {0}.FORMAT_ID, {0}.LAYOUT_TYPE, {0}.USER_ID, {0}.MODIFIED, {0}.MODIFIED_BY, {0}.DATA FROM {0} WHERE {0}.TENANT_ID = {1} AND {0}.HIERARCHY_ID = {2} AND {0}.ITEMURI = {3} AND (({0}.LAYOUT_TYPE = {4} AND {0}.USER_ID = {5}) OR {0}.LAYOUT_TYPE IN ({6}, {7}))",
                  ipLayout.TableName, cmd.AddParameterIn("TENANT_ID", ipLayout.TENANT_ID, tenantId), cmd.AddParameterIn("HIERARCHY_ID", ipLayout.HIERARCHY_ID, hierarchyId), cmd.AddParameterIn("GET_ITEMURI", ipLayout.ITEMURI, itemUri), (int)LayoutType.Custom, cmd.AddParameterIn("CURRENT_USER_ID", ipLayout.USER_ID, userId), (int)LayoutType.DefaultUserOverride, (int)LayoutType.Default);

                using (IDataReader ir = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (ir.Read())
                    {
                        return ReadSingleLayout(ir);
                    }
                    return null;
                }
            }
        }


        /// <summary>
        /// Removes a user's Custom and DefaultUserOverride rows in the tenant across all
        /// hierarchies and formats, leaving Default rows in place.
        /// </summary>
        public void Layout_DeleteAllUser(NorneniaDBConnection con, IDbTransaction trans, int tenantId, int userId)
        {
            using (NorneniaDBCommandBuilder.Delete cmd = con.CreateDelete(trans, ipLayout.TableName))
            {
                BuildDeleteFilter(cmd, ipLayout.TENANT_ID, tenantId);
                BuildDeleteFilter(cmd, ipLayout.USER_ID, userId);
                cmd.AddConditionString(string.Format("LAYOUT_TYPE in ({0}, {1})", (int)LayoutType.Custom, (int)LayoutType.DefaultUserOverride));
                int count = cmd.Execute();
            }
        }

        /// <summary>
        /// Removes every layout of a format in all tenants, hierarchies and sites.
        /// </summary>
        public void Layout_DeleteAllFormatId(NorneniaDBConnection con, IDbTransaction trans, int formatId)
        {
            using (NorneniaDBCommandBuilder.Delete cmd = con.CreateDelete(trans, ipLayout.TableName))
            {
                BuildDeleteFilter(cmd, ipLayout.FORMAT_ID, formatId);
                int count = cmd.Execute();
            }
        }

        /// <summary>
        /// Removes the layouts of one format in one hierarchy and site.
        /// </summary>
        public void Layout_DeleteAll(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int siteId, int formatId)
        {
            using (NorneniaDBCommandBuilder.Delete cmd = con.CreateDelete(trans, ipLayout.TableName))
            {
                BuildDeleteFilter(cmd, ipLayout.HIERARCHY_ID, hierarchyId);
                BuildDeleteFilter(cmd, ipLayout.SITE_ID, siteId);
                BuildDeleteFilter(cmd, ipLayout.FORMAT_ID, formatId);

                cmd.Execute();
            }
        }

        /// <summary>
        /// Removes layouts whose ITEMURI equals itemUri exactly, within one hierarchy and site.
        /// </summary>
        public void Layout_DeleteAllItemUri(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int siteId, string itemUri)
        {
            using (NorneniaDBCommandBuilder.Delete cmd = con.CreateDelete(trans, ipLayout.TableName))
            {
                BuildDeleteFilter(cmd, ipLayout.HIERARCHY_ID, hierarchyId);
                BuildDeleteFilter(cmd, ipLayout.SITE_ID, siteId);
                BuildDeleteFilter(cmd, ipLayout.ITEMURI, itemUri);

                int count = cmd.Execute();
            }
        }

        /// <summary>
        /// Removes layouts at and under an item URI whose format belongs to the given element type.
        /// With "3/7", rows holding "3/7/" or any URI that begins with "3/7/" match, and a row
        /// holding exactly "3/7" does not.
        /// </summary>
        public void Layout_DeleteAllItemUriLevel(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int siteId, string itemUri, ElementType elementType)
        {

            using (var cmd = con.CreateCommand(trans))
            {

                cmd.CommandText = string.Format("DELETE FROM {0} WHERE {0}.HIERARCHY_ID = {2} AND {0}.SITE_ID = {3} AND ({0}.ITEMURI LIKE {4} OR {0}.ITEMURI = {5}) AND {0}.FORMAT_ID IN (SELECT {1}.ID FROM {1} WHERE {1}.ELEMENT_TYPE = {6})",
                    ipLayout.TableName,
                    ipFormatOwner.TableName,
                    cmd.AddParameterIn("HIERARCHY_ID", ipLayout.HIERARCHY_ID, hierarchyId),
                    cmd.AddParameterIn("SITE_ID", ipLayout.SITE_ID, siteId),
                    cmd.AddParameterIn("ITEMURI", ipLayout.ITEMURI, itemUri + "/%"),
                    cmd.AddParameterIn("ITEMURI_EXACT", ipLayout.ITEMURI, itemUri + "/"),
                    cmd.AddParameterIn("ELEMENT_TYPE", ipFormatOwner.ELEMENT_TYPE, (int)elementType)
                    );

                int count = cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same element type restriction, but matched only by LIKE itemUri/%, so the URI must begin
        /// with itemUri followed by a slash.
        /// </summary>
        public void Layout_DeleteAllItemUri(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, int siteId, string itemUri, ElementType elementType)
        {

            using (var cmd = con.CreateCommand(trans))
            {

                cmd.CommandText = string.Format("DELETE FROM {0} WHERE {0}.HIERARCHY_ID = {2} AND {0}.SITE_ID = {3} AND {0}.ITEMURI LIKE {4} AND {0}.FORMAT_ID IN (SELECT {1}.ID FROM {1} WHERE {1}.ELEMENT_TYPE = {5})",
                    ipLayout.TableName,
                    ipFormatOwner.TableName,
                    cmd.AddParameterIn("HIERARCHY_ID", ipLayout.HIERARCHY_ID, hierarchyId),
                    cmd.AddParameterIn("SITE_ID", ipLayout.SITE_ID, siteId),
                    cmd.AddParameterIn("ITEMURI", ipLayout.ITEMURI, itemUri + "/%"),
                    cmd.AddParameterIn("ELEMENT_TYPE", ipFormatOwner.ELEMENT_TYPE, (int)elementType)
                    );

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Maps a layout row: a null TENANT_ID becomes 1 and a null MODIFIED becomes
        /// DateTime.MinValue. Data is turned back from &lt;CFinalContainer&gt; to
        /// &lt;CLoadingManager&gt;, undoing the replacement made before saving.
        /// </summary>
        private Layout ReadSingleLayout(IDataReader reader)
        {

            Layout layout = new Layout(ConvertValue(reader, 0, 0))
            {
                TenantId = ConvertValue(reader, 1, 1),
                HierarchyId = ConvertValue(reader, 2, 0),
                SiteId = ConvertValue(reader, 3, 0),
                ItemUri = ConvertValue(reader, 4, string.Empty),
                FormatId = ConvertValue(reader, 5, 0),
                Type = (LayoutType)ConvertValue(reader, 6, 0),
                UserId = ConvertValue(reader, 7, 0),
                Modified = ConvertValue(reader, 8, DateTime.MinValue),
                ModifiedBy = ConvertValue(reader, 9, 0),
                Data = ConvertValue(reader, 10, string.Empty)

            };
            layout.Data = layout.Data.Replace("<CFinalContainer>", "<CLoadingManager>");
            return layout;
        }

        #endregion

        /// <summary>
        /// One permission row of a share link; the reader puts -1 in place of null IDs.
        /// </summary>
        public class ShareLinkPermissionDataRow
        {
            public int GroupId = 0;
            public int UserId = 0;
            public int RightId = 0;
            public int LinkId = 0;
        }



        #region reminder

        /// <summary>
        /// Inserts a reminder and returns the generated ID. Unlike InsertOwnerElementFormat, it
        /// does not write the key back into the passed object.
        /// </summary>
        public static int InsertReminder(NorneniaDBConnection con, IDbTransaction trans, Reminder toCreateUpdate)
        {

            using (NorneniaDBCommandBuilder.Insert cmd = con.CreateInsert(trans, ipReminder.TableName))
            {
                cmd.AddValue(ipReminder.CREATOR_ID, toCreateUpdate.CreatorID);
                cmd.AddValue(ipReminder.CREATION_DATE, toCreateUpdate.CreationDate);
                cmd.AddValue(ipReminder.REMINDER_DATE, toCreateUpdate.ReminderDate);
                cmd.AddValue(ipReminder.REASON, toCreateUpdate.Reason);

                cmd.AddValue(ipReminder.IS_CHECKED_MAIL, toCreateUpdate.IsCheckedMail);
                cmd.AddValue(ipReminder.IS_CHECKED_TASK, toCreateUpdate.IsCheckedTask);
                cmd.AddValue(ipReminder.IS_CHECKED_CALENDAR, toCreateUpdate.IsCheckedCalendar);
                cmd.AddValue(ipReminder.OUTLOOK_TASK_ID, toCreateUpdate.OutlookTaskID);
                cmd.AddValue(ipReminder.OUTLOOK_CALENDAR_ENTRY_ID, toCreateUpdate.OutlookCalendarEntryID);
                cmd.AddValue(ipReminder.NOTIFICATION_MESSAGE_ID, toCreateUpdate.NotificationMessageID);
                cmd.AddValue(ipReminder.PRIORITY, (int)toCreateUpdate.Priority);
                cmd.AddValue(ipReminder.LAST_MODIFIED_DATE, toCreateUpdate.LastModifiedDate);
                cmd.AddValue(ipReminder.LAST_MODIFIED_USER_ID, toCreateUpdate.LastModifiedUserId);
                cmd.AddValue(ipReminder.ITEMURI, toCreateUpdate.ItemUri);

                cmd.AddValue(ipReminder.RECIPIENT_USER_ID, toCreateUpdate.RecipientUserId);
                cmd.AddValue(ipReminder.RECIPIENT_GROUP_ID, toCreateUpdate.RecipientGroupId);

                cmd.SetAutoKeyParameter("ID", DbType.Int32, 0);
                var execute = cmd.Execute();

                return Convert.ToInt32(cmd.AutoKeyValue);
            }
        }


        /// <summary>
        /// Overwrites every column of the row with the reminder's REMINDER_ID and returns that ID,
        /// not the affected-row count, so a missing row does not show in the result.
        /// ReminderID.Value throws InvalidOperationException when the ID is null.
        /// </summary>
        public static int UpdateReminder(NorneniaDBConnection con, IDbTransaction trans, Reminder toCreateUpdate)
        {
            using (NorneniaDBCommandBuilder.Update cmd = con.CreateUpdate(trans, ipReminder.TableName))
            {
                BuildUpdateFilter(cmd, ipReminder.REMINDER_ID, toCreateUpdate.ReminderID);
                cmd.AddSet(ipReminder.CREATOR_ID, toCreateUpdate.CreatorID);
                cmd.AddSet(ipReminder.CREATION_DATE, toCreateUpdate.CreationDate);
                cmd.AddSet(ipReminder.REMINDER_DATE, toCreateUpdate.ReminderDate);
                cmd.AddSet(ipReminder.REASON, toCreateUpdate.Reason);

                cmd.AddSet(ipReminder.IS_CHECKED_MAIL, toCreateUpdate.IsCheckedMail);
                cmd.AddSet(ipReminder.IS_CHECKED_TASK, toCreateUpdate.IsCheckedTask);
                cmd.AddSet(ipReminder.IS_CHECKED_CALENDAR, toCreateUpdate.IsCheckedCalendar);
                cmd.AddSet(ipReminder.OUTLOOK_TASK_ID, toCreateUpdate.OutlookTaskID);
                cmd.AddSet(ipReminder.OUTLOOK_CALENDAR_ENTRY_ID, toCreateUpdate.OutlookCalendarEntryID);
                cmd.AddSet(ipReminder.NOTIFICATION_MESSAGE_ID, toCreateUpdate.NotificationMessageID);
                cmd.AddSet(ipReminder.PRIORITY, (int)toCreateUpdate.Priority);
                cmd.AddSet(ipReminder.LAST_MODIFIED_DATE, toCreateUpdate.LastModifiedDate);
                cmd.AddSet(ipReminder.LAST_MODIFIED_USER_ID, toCreateUpdate.LastModifiedUserId);
                cmd.AddSet(ipReminder.ITEMURI, toCreateUpdate.ItemUri);
                cmd.AddSet(ipReminder.RECIPIENT_USER_ID, toCreateUpdate.RecipientUserId);
                cmd.AddSet(ipReminder.RECIPIENT_GROUP_ID, toCreateUpdate.RecipientGroupId);

                var execute = cmd.Execute();

                return toCreateUpdate.ReminderID.Value;
            }
        }

        public static int DeleteReminder(NorneniaDBConnection con, IDbTransaction trans, int reminderID)
        {
            using (NorneniaDBCommandBuilder.Delete cmd = con.CreateDelete(trans, ipReminder.TableName))
            {
                BuildDeleteFilter(cmd, ipReminder.REMINDER_ID, reminderID);
                return cmd.Execute();
            }
        }

        /// <summary>
        /// Lists reminders matching all given criteria. A null reminderDateFrom becomes the local
        /// DateTime.Now, so only reminders due now or later are returned; passing DateTime.MinValue
        /// removes the date filter.
        /// </summary>
        public static List<Reminder> GetReminders(NorneniaDBConnection con, IDbTransaction trans, int? creatorId = null, int? recipientUserId = null, List<int> recipientUserGroupIds = null, int? recipientGroupId = null, DateTime? reminderDateFrom = null, string itemURI = null, bool itemIncludeSubtree = false)
        {
            if (reminderDateFrom == null)
                reminderDateFrom = DateTime.Now;

            using (var cmd = con.CreateCommand(trans))
            {
                // Parameters are added to cmd while the filter text is built, so that same command
                // must then receive the text and run it.
                string filter = CreateGetReminderFilter(creatorId, recipientUserId, recipientUserGroupIds, recipientGroupId, reminderDateFrom, itemURI, itemIncludeSubtree, cmd);
                cmd.CommandText = GetReminderCommandText(filter);
                return ExecuteGetReminders(cmd);
            }
        }

        /// <summary>
        /// Lists reminders addressed to the user directly or through any of the user's groups,
        /// optionally for one exact item URI. It uses the same date default as GetReminders.
        /// </summary>
        public static List<Reminder> GetRemindersActiveForItemUri(NorneniaDBConnection con, IDbTransaction trans, int userId, string itemUri = null, DateTime? reminderDateFrom = null)
        {
            if (reminderDateFrom == null)
                reminderDateFrom = DateTime.Now;

            using (var cmd = con.CreateCommand(trans))
            {
                string filter = CreateGetReminderFilter(userId, itemUri, reminderDateFrom, cmd);
                cmd.CommandText = GetReminderCommandText(filter);
                return ExecuteGetReminders(cmd);
            }
        }

        /// <summary>
        /// Counts reminders with the same filter rules as GetReminders.
        /// </summary>
        public static int GetRemindersCount(NorneniaDBConnection con, IDbTransaction trans, int? creatorId = null, int? recipientUserId = null, List<int> recipientUserGroupIds = null, int? recipientGroupId = null, DateTime? reminderDateFrom = null, string itemURI = null, bool itemIncludeSubtree = false)
        {
            if (reminderDateFrom == null)
                reminderDateFrom = DateTime.Now;

            using (var cmd = con.CreateCommand(trans))
            {
                string filter = CreateGetReminderFilter(creatorId, recipientUserId, recipientUserGroupIds, recipientGroupId, reminderDateFrom, itemURI, itemIncludeSubtree, cmd);
                cmd.CommandText = GetReminderCountCommandText(filter);
                using (var reader = cmd.ExecuteReader())
                {
                    // COUNT(*) returns one row, so the first read returns. The log call after the
                    // loop runs, and -1 is returned, only if the reader yields no row.
                    while (reader.Read())
                    {
                        return ConvertValue<int>(reader, 0, 0);
                    }
                }
            }
            log.MyError("Impossible branch.", "Should not see this");
            return -1;
        }

        /// <summary>
        /// Runs one count per item URI with otherwise identical filters and returns the counts
        /// keyed by URI; a repeated URI keeps the last count. Each URI gets a fresh command because
        /// parameters build up on a command as its filter is created.
        /// </summary>
        public static Dictionary<string, int> GetRemindersCount(NorneniaDBConnection con, IDbTransaction trans, int? creatorId = null, int? recipientUserId = null, List<int> recipientUserGroupIds = null, int? recipientGroupId = null, DateTime? reminderDateFrom = null, IEnumerable<string> itemURIs = null, bool itemIncludeSubtree = false)
        {
            if (reminderDateFrom == null)
                reminderDateFrom = DateTime.Now;

            var ret = new Dictionary<string, int>();


            // itemURIs must not be null; a foreach over null throws NullReferenceException.
            foreach (var itemURI in itemURIs)
            {
                using (var cmd = con.CreateCommand(trans))
                {
                    string filter = CreateGetReminderFilter(creatorId, recipientUserId, recipientUserGroupIds, recipientGroupId, reminderDateFrom, itemURI, itemIncludeSubtree, cmd);
                    cmd.CommandText = GetReminderCountCommandText(filter);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int count = ConvertValue<int>(reader, 0, 0);
                            ret[itemURI] = count;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Joins the conditions with AND. A recipient user alone gives RECIPIENT_USER_ID = p, and
        /// groups alone give RECIPIENT_GROUP_ID IN (2,3) with the IDs as literals. Both together
        /// give (RECIPIENT_USER_ID = p OR RECIPIENT_GROUP_ID IN (2,3)). For creator 5, user 9,
        /// groups [2,3] and a start date, the result is CREATOR_ID = p1 AND (RECIPIENT_USER_ID = p2
        /// OR RECIPIENT_GROUP_ID IN (2,3)) AND REMINDER_DATE &gt;= p3.
        /// </summary>
        private static string CreateGetReminderFilter(int? creatorId, int? recipientUserId, List<int> recipientUserGroupIds, int? recipientGroupId, DateTime? reminderDateFrom, string itemURI, bool itemIncludeSubtree, NorneniaDBCommand cmd)
        {
            StringBuilder sb = new StringBuilder();
            if (creatorId.HasValue)
            {
                CreateWhereClause(ipReminder.CREATOR_ID, " = ", creatorId.Value, cmd, sb);
            }

            if (recipientUserId.HasValue && recipientUserGroupIds == null)
            {
                CreateWhereClause(ipReminder.RECIPIENT_USER_ID, " = ", recipientUserId.Value, cmd, sb);
            }
            else if (!recipientUserId.HasValue && recipientUserGroupIds != null)
            {
                AppendWhereClause(ipReminder.RECIPIENT_GROUP_ID, " IN ", string.Format("({0})", recipientUserGroupIds.ToStringJoin(",")), sb);
            }
            else if (recipientUserId.HasValue && recipientUserGroupIds != null)
            {
                // Called without a StringBuilder, so the two clauses are only returned here and
                // then wrapped together in parentheses below.
                string userClause = CreateWhereClause(ipReminder.RECIPIENT_USER_ID, " = ", recipientUserId.Value, cmd);
                string groupClause = AppendWhereClause(ipReminder.RECIPIENT_GROUP_ID, " IN ", string.Format("({0})", recipientUserGroupIds.ToStringJoin(",")));
                if (sb.Length != 0)
                {
                    sb.Append(" AND ");
                }
                sb.AppendFormat("({0} OR {1})", userClause, groupClause);
            }

            if (recipientGroupId.HasValue)
            {
                CreateWhereClause(ipReminder.RECIPIENT_GROUP_ID, " = ", recipientGroupId.Value, cmd, sb);
            }

            // DateTime.MinValue switches the date condition off; the public callers replace null
            // with DateTime.Now before reaching this point.
            if (reminderDateFrom != DateTime.MinValue)
            {
                CreateWhereClause(ipReminder.REMINDER_DATE, " >= ", reminderDateFrom, cmd, sb);
            }

            if (itemURI != null)
            {
                if (!itemIncludeSubtree)
                {
                    CreateWhereClause(ipReminder.ITEMURI, " = ", itemURI, cmd, sb);
                }
                else
                {
                    // A subtree search matches every URI that starts with itemURI, through a
                    // trailing %.
                    CreateWhereClause(ipReminder.ITEMURI, " like ", itemURI + "%", cmd, sb);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first condition is always present, so every later clause is joined with AND. The
        /// user ID is bound once, under a parameter named CREATOR_ID, and serves both the direct
        /// recipient test and the group membership subquery.
        /// </summary>
        private static string CreateGetReminderFilter(int userId, string itemUri, DateTime? reminderDateFrom, NorneniaDBCommand cmd)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("(RECIPIENT_USER_ID = {1} OR RECIPIENT_GROUP_ID IN (SELECT GROUP_ID FROM {0}IP_GROUPUSER WHERE USER_ID = {1}))", schema, cmd.AddParameterIn("CREATOR_ID", DbType.Int32, userId));

            if (itemUri != null)
            {
                CreateWhereClause(ipReminder.ITEMURI, " = ", itemUri, cmd, sb);
            }

            if (reminderDateFrom != DateTime.MinValue)
            {
                CreateWhereClause(ipReminder.REMINDER_DATE, " >= ", reminderDateFrom, cmd, sb);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Binds paramValue as a parameter typed by the column descriptor and passes its
        /// placeholder on as the value.
        /// </summary>
        private static string CreateWhereClause(ColumnInfo field, string compareOperator, object paramValue, NorneniaDBCommand cmd, StringBuilder sb = null, string andOr = " AND ")
        {
            return AppendWhereClause(field, compareOperator, cmd.AddParameterIn(field, paramValue), sb, andOr);
        }

        /// <summary>
        /// Writes name, operator and value as text, where the value is either a placeholder or a
        /// literal list. When sb is given, the clause is appended after andOr unless sb is empty.
        /// The clause alone is returned in both cases.
        /// </summary>
        private static string AppendWhereClause(ColumnInfo field, string compareOperator, object value, StringBuilder sb = null, string andOr = " AND ")
        {
            string clause = "";
            clause = string.Format("{0}{1}{2}", field.Name, compareOperator, value);
            if (sb != null)
            {
                if (sb.Length != 0)
                {
                    sb.Append(andOr);
                }
                sb.Append(clause);
            }
            return clause;
        }

        /// <summary>
        /// Returns the reminder with this ID, or null when there is none.
        /// </summary>
        public static Reminder GetReminderByID(NorneniaDBConnection con, IDbTransaction trans, int reminderID)
        {

            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                string filter = string.Format("REMINDER_ID = {0}", cmd.AddParameterIn(ipReminder.REMINDER_ID, reminderID));
                cmd.CommandText = GetReminderCommandText(filter);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return ReadRemiderFromReader(reader);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The column order here is the order in which ReadRemiderFromReader reads by index.
        /// </summary>
        private static string GetReminderCommandText(string filter)
        {
            return string.Format("SELECT {0}.REMINDER_ID, {0}.CREATOR_ID, {0}.CREATION_DATE, {0}.REMINDER_DATE, {0}.REASON, {0}.PRIORITY, {0}.IS_CHECKED_MAIL, {0}.IS_CHECKED_TASK, {0}.IS_CHECKED_CALENDAR, {0}.OUTLOOK_TASK_ID, {0}.OUTLOOK_CALENDAR_ENTRY_ID, {0}.NOTIFICATION_MESSAGE_ID, {0}.LAST_MODIFIED_DATE, {0}.LAST_MODIFIED_USER_ID, {0}.ITEMURI, {0}.RECIPIENT_USER_ID, {0}.RECIPIENT_GROUP_ID FROM {0} WHERE {1}",
                      ipReminder.TableName,
                      filter);
        }
        private static string GetReminderCountCommandText(string filter)
        {
            return string.Format("SELECT COUNT(*) FROM {0} WHERE {1}",
                      ipReminder.TableName,
                      filter);
        }


        private static List<Reminder> ExecuteGetReminders(NorneniaDBCommand command)
        {
            using (IDataReader reader = command.ExecuteReader())
            {
                return ExecuteGetReminders(reader);
            }
        }

        /// <summary>
        /// Accepts a Guid or its text form for NOTIFICATION_MESSAGE_ID. Null, DBNull and empty text
        /// give null, and text that is not a GUID makes Guid.Parse throw FormatException.
        /// </summary>
        private static Nullable<Guid> GetNullableGuidFromObject(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            if (value is Guid)
                return (Guid)value;

            string textValue = value.ToString();
            if (string.IsNullOrEmpty(textValue))
                return null;
            return Guid.Parse(textValue);
        }

        private static List<Reminder> ExecuteGetReminders(IDataReader reader)
        {
            List<Reminder> results = new List<Reminder>();
            while (reader.Read())
            {
                Reminder reminder = ReadRemiderFromReader(reader);
                results.Add(reminder);
            }
            return results;
        }

        /// <summary>
        /// Null columns become -1, DateTime.MinValue, false or an empty string according to their
        /// type. Recipient IDs stay null when absent, so user and group recipients can be told
        /// apart.
        /// </summary>
        private static Reminder ReadRemiderFromReader(IDataReader reader)
        {
            Reminder reminder = new Reminder()
            {
                ReminderID = ConvertValue(reader, 0, -1),
                CreatorID = ConvertValue(reader, 1, -1),
                CreationDate = ConvertValue(reader, 2, DateTime.MinValue),
                ReminderDate = ConvertValue(reader, 3, DateTime.MinValue),
                Reason = ConvertValue(reader, 4, string.Empty),
                Priority = (ReminderPriority)ConvertValue(reader, 5, -1),
                IsCheckedMail = ConvertValue(reader, 6, false),
                IsCheckedTask = ConvertValue(reader, 7, false),
                IsCheckedCalendar = ConvertValue(reader, 8, false),
                OutlookTaskID = ConvertValue(reader, 9, string.Empty),
                OutlookCalendarEntryID = ConvertValue(reader, 10, string.Empty),
                NotificationMessageID = GetNullableGuidFromObject(reader.GetValue(11)),
                LastModifiedDate = ConvertValue(reader, 12, DateTime.MinValue),
                LastModifiedUserId = ConvertValue(reader, 13, -1),
                ItemUri = ConvertValue(reader, 14, string.Empty),
                RecipientUserId = ConvertValue<int?>(reader, 15, null),
                RecipientGroupId = ConvertValue<int?>(reader, 16, null),
            };
            return reminder;
        }


        #endregion

        #region SEARCH_INDEX


        /// <summary>
        /// Removes the tenant's fulltext queue rows for one hierarchy, meaning URIs starting with
        /// "4/" or "defaultForm/4/" for hierarchy 4. The first statement removes rows with STATUS
        /// 0, and the second removes every matching row; both reuse the same parameters on one
        /// command. The context from CreateOrShareConnection is committed at the end.
        /// </summary>
        public void SearchDeleteQueue(NorneniaDBConnection dbConn, IDbTransaction dbTran, int tenantId, int hierarchyId)
        {
            using (DBContext ctx = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                using (NorneniaDBCommand cmd = ctx.Connection.CreateCommand(ctx.Transaction))
                {
                    string normalTenantIdParam = cmd.AddParameterIn(ipFulltext.TENANT_ID, tenantId);
                    // The parameter names ITEURI_NORMAL and ITEURI_DEFAULTFORM let one command
                    // carry both URI patterns.
                    string normalURI = cmd.AddParameterIn("ITEURI_NORMAL", ipFulltext.FT_ITEMURI, string.Format("{0}/%", hierarchyId));
                    string defaultURI = cmd.AddParameterIn("ITEURI_DEFAULTFORM", ipFulltext.FT_ITEMURI, string.Format("defaultForm/{0}/%", hierarchyId));
                    //killidle
                    cmd.CommandText = string.Format("DELETE FROM {0} WHERE {0}.{1} = {2} AND ({0}.{3} like {4} OR {0}.{3} like {5}) AND {0}.STATUS = 0",
                        ipFulltext.TableName,
                        ipFulltext.TENANT_ID.Name,
                        normalTenantIdParam,
                        ipFulltext.FT_ITEMURI.Name,
                        normalURI,
                        defaultURI);
                    cmd.ExecuteNonQuery();


                    //killall
                    cmd.CommandText = string.Format("DELETE FROM {0} WHERE {0}.{1} = {2} AND ({0}.{3} like {4} OR {0}.{3} like {5})",
                        ipFulltext.TableName,
                        ipFulltext.TENANT_ID.Name,
                        normalTenantIdParam,
                        ipFulltext.FT_ITEMURI.Name,
                        normalURI,
                        defaultURI);

                    int ires = cmd.ExecuteNonQuery();



                    ctx.Commit();
                }
            }
        }

        /// <summary>
        /// Removes the tenant's queue rows in two steps. First it deletes rows older than the
        /// newest REQUEST_DATE in the whole table, across tenants; then it deletes all remaining
        /// rows of the tenant. The context is committed at the end, as in SearchDeleteQueue.
        /// </summary>
        public void SearchDeleteQueueAll(NorneniaDBConnection dbConn, IDbTransaction dbTran, int tenantId)
        {
            using (DBContext ctx = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                using (NorneniaDBCommand cmd = ctx.Connection.CreateCommand(ctx.Transaction))
                {
                    string normalTenantIdParam = cmd.AddParameterIn(ipFulltext.TENANT_ID, tenantId);
                    cmd.CommandText = string.Format("DELETE FROM {0} WHERE {0}.REQUEST_DATE < (SELECT MAX({0}.REQUEST_DATE) FROM {0}) AND {0}.{1} = {2}",
                        ipFulltext.TableName,
                        ipFulltext.TENANT_ID.Name,
                        normalTenantIdParam);



                    int ires = cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("DELETE FROM {0} WHERE {0}.{1} = {2}",
                           ipFulltext.TableName,
                           ipFulltext.TENANT_ID.Name,
                           normalTenantIdParam);


                    ires = cmd.ExecuteNonQuery();



                    ctx.Commit();
                }
            }
        }

        /// <summary>
        /// Queues one fulltext request per (URI, action, data) entry and returns the number
        /// inserted. All rows share the tenant, STATUS 0 and one REQUEST_DATE taken before the
        /// loop. With checkExistance, an entry is skipped when a row with the same tenant, URI and
        /// action already exists. Null or empty input returns 0 without opening a context.
        /// </summary>
        public int SearchInsertIndex(NorneniaDBConnection dbConn, IDbTransaction dbTran, int tenantId, List<Tuple<string, ip.IndexAction, string>> uriActionData, bool checkExistance)
        {
            int ret = 0;
            if (uriActionData == null || uriActionData.Count == 0) return 0;
            using (DBContext ctx = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                using (NorneniaDBCommandBuilder.Insert cmd = ctx.Connection.CreateInsert(ctx.Transaction, ipFulltext.TableName))
                {


                    using (NorneniaDBCommand checkExists = checkExistance ? ctx.Connection.CreateCommand(ctx.Transaction) : null)
                    {
                        // The first entry only seeds the parameter values needed to prepare both
                        // commands; the loop rebinds them for every entry, including the first.
                        var firstUriItem = uriActionData.First();

                        if (checkExistance)
                        {
                            checkExists.CommandText = string.Format("SELECT 1 FROM {0} WHERE TENANT_ID = {1} AND FT_ITEMURI = {2} AND ACTION = {3}",
                                ipFulltext.TableName,
                                checkExists.AddParameterIn(ipFulltext.TENANT_ID, tenantId),
                                checkExists.AddParameterIn(ipFulltext.FT_ITEMURI, firstUriItem.Item1),
                                checkExists.AddParameterIn(ipFulltext.ACTION, (int)firstUriItem.Item2)
                                );
                            checkExists.Prepare();
                        }




                        //prepare insert for loop
                        cmd.AddValue(ipFulltext.TENANT_ID, tenantId);
                        cmd.AddValue(ipFulltext.STATUS, 0);
                        cmd.AddValue(ipFulltext.FT_ITEMURI, firstUriItem.Item1);
                        cmd.AddValue(ipFulltext.ACTION, (int)firstUriItem.Item2);
                        cmd.AddValue(ipFulltext.ACTION_DATA, firstUriItem.Item3);
                        // REQUEST_DATE is bound once here and is not rebound inside the loop.
                        cmd.AddValue(ipFulltext.REQUEST_DATE, DateTime.UtcNow);
                        cmd.Prepare();




                        foreach (var uriAction in uriActionData)
                        {



                            if (checkExistance)
                            {
                                checkExists.SetParamValue(ipFulltext.FT_ITEMURI.Name, uriAction.Item1);
                                checkExists.SetParamValue(ipFulltext.ACTION.Name, uriAction.Item2);
                                // The check runs on ctx.Transaction like the insert, so rows
                                // inserted earlier in this loop are also found, and repeated
                                // entries in the input are queued once.
                                if (ConvertValue<int>(checkExists.ExecuteScalar(), 0) > 0)
                                {
                                    continue;
                                }
                            }




                            cmd.SetParamValue(ipFulltext.FT_ITEMURI.Name, uriAction.Item1);
                            cmd.SetParamValue(ipFulltext.ACTION.Name, (int)uriAction.Item2);
                            cmd.SetParamValue(ipFulltext.ACTION_DATA.Name, uriAction.Item3);
                            var execute = cmd.Execute();
                            ret++;
                        }
                        // Commits once, after all inserts.
                        ctx.Commit();
                    }
                }
            }
            return ret;
        }


        #endregion

        #region SearchBox

        /// <summary>
        /// Lists the tenant's forms of type SearchForm, with the type written as the enum name,
        /// ordered by header. Rows whose XML cannot be parsed are logged and left out.
        /// </summary>
        public List<SearchFormInfo> GetSearchFormInfos(NorneniaDBConnection con, IDbTransaction trans, int tenantId)
        {
            List<SearchFormInfo> ret = new List<SearchFormInfo>();
            using (var cmd = con.CreateCommand(trans))
            {

                cmd.CommandText = "SELECT ID, HEADER, DATA FROM " + schema +
                    "IP_SEARCH_FORM WHERE TYPE= " + cmd.AddParameterIn("TYPE", DbType.AnsiString, SearchBoxCommon.FormType2.SearchForm.ToString()) +
                    " AND TENANT_ID = " + cmd.AddParameterIn("TENANT_ID", DbType.Int32, tenantId) + " ORDER BY HEADER ASC";
                using (var ir = cmd.ExecuteReader())
                {
                    while (ir.Read())
                    {
                        SearchFormInfo sfi = ReadSingleSearchFormInfo(ir);
                        if (sfi != null)
                        {
                            ret.Add(sfi);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the form with this ID for the tenant, or null when it is missing or its XML
        /// cannot be parsed.
        /// </summary>
        public SearchFormInfo GetSearchFormInfo(NorneniaDBConnection con, IDbTransaction trans, int tenantId, int searchFormId)
        {
            using (NorneniaDBCommand cmd = con.CreateCommand(trans))
            {
                cmd.CommandText = "SELECT ID, HEADER, DATA FROM " + schema +
                    "IP_SEARCH_FORM WHERE ID = " + cmd.AddParameterIn("searchFormId", DbType.Int32, searchFormId) +
                    " AND TENANT_ID = " + cmd.AddParameterIn("TENANT_ID", DbType.Int32, tenantId);
                using (IDataReader ir = cmd.ExecuteReader())
                {
                    if (ir.Read())
                    {
                        return ReadSingleSearchFormInfo(ir);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the ID and header, then parses the XML in column 2. A parse error is logged with
        /// the ID, header and XML, and null is returned.
        /// </summary>
        private static SearchFormInfo ReadSingleSearchFormInfo(IDataReader reader)
        {
            SearchFormInfo ret = new SearchFormInfo() { FormID = ConvertValue(reader, 0, -1), Header = ConvertValue(reader, 1, string.Empty) };
            string xml = ConvertValue(reader, 2, string.Empty);
            try
            {
                ret.Form = SearchForm.FromXml(xml);
                return ret;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in the SearchForm Xml.SearchForm id = {0}, SearchForm Header = {1}, SearchForm Xml=\"{2}\".", ret.FormID, ret.Header, xml), ex);
                return null;
            }
        }

        #endregion


    }
}
