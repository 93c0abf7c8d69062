/*
 * Reads and writes rows of the Setting table: named string values tied to a Level and to TenantId,
 * HierarchyId, SiteId, FormatId, UserId and ItemUri scope columns. Each public method opens or
 * shares a DBContext and creates one command. Small private helpers append "and ..." fragments to
 * the command text and bind their values as parameters on that same command. Result rows are
 * mapped by column position through SafeAssembly or LoaderAssembly. The helpers differ in how they
 * treat an id of 0 or below: HierarchyCondition also accepts rows whose column is 0, the Optional
 * variants skip negative ids, and the exact variants require plain equality. The static
 * SettingTableDefinition, built once in the static constructor, supplies the table name and column
 * metadata to every query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace HierarchyModule.Settings
{
    using log4net;

    using Nornenia.API.Loader;
    using Nornenia.API;
    using Nornenia.Unify.Common;

    using Nornenia.DB;
    using Nornenia.DB; using static Nornenia.DB.DBAccess;
    using wpcommon;

    using HierarchyCommon;

    public partial class SettingsDataAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SettingsDataAccess));

        /// <summary>
        /// Column metadata for the Setting table; its fields are declared in the same order in
        /// which SafeAssembly and LoaderAssembly read columns by position. Each ColumnInfo carries
        /// the column name and DbType used when parameters are bound. Only ItemUri, Reason and
        /// Value pass true as the last constructor argument.
        /// </summary>
        class SettingTable : Nornenia.DB.NorneniaDBTableInfo
        {
            public ColumnInfo Id = new ColumnInfo("Id", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public ColumnInfo Name = new ColumnInfo("Name", DbType.String, "String", LenType.Name, 100, -1, false);
            public ColumnInfo Level = new ColumnInfo("Level", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public ColumnInfo TenantId = new ColumnInfo("TenantId", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public ColumnInfo HierarchyId = new ColumnInfo("HierarchyId", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public ColumnInfo SiteId = new ColumnInfo("SiteId", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public ColumnInfo FormatId = new ColumnInfo("FormatId", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public ColumnInfo ItemUri = new ColumnInfo("ItemUri", DbType.AnsiString, "String", LenType.Name, 900, -1, true);
            public ColumnInfo UserId = new ColumnInfo("UserId", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public ColumnInfo Reason = new ColumnInfo("Reason", DbType.String, "String", LenType.Name, 200, -1, true);
            public ColumnInfo Modified = new ColumnInfo("Modified", DbType.DateTime, "DateTime", LenType.Date, 23, 3, false);
            public ColumnInfo ModifiedBy = new ColumnInfo("ModifiedBy", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public ColumnInfo OverrideGroup = new ColumnInfo("OverrideGroup", DbType.Int32, "Numeric", LenType.Len, 10, 0, false);
            public ColumnInfo Value = new ColumnInfo("Value", DbType.String, "String", LenType.Name, 4000, -1, true);
            public ColumnInfo Enabled = new ColumnInfo("Enabled", DbType.Boolean, "Bool", LenType.Name, 1, -1, false);

            /// <summary>
            /// Passes the table name and connection to the base table info.
            /// </summary>
            public SettingTable(string tableName, NorneniaDBConnection conn) : base(tableName, conn)
            {
            }

            /// <summary>
            /// Sets only the table name and takes no connection; the static constructor uses this
            /// form to build the shared definition.
            /// </summary>
            public SettingTable(string tableName)
            {
                TableName = tableName;
            }
        }


        /// <summary>
        /// Runs once before the first use of the class, so every method sees a
        /// SettingTableDefinition whose TableName is the configured schema prefix followed by
        /// "Setting".
        /// </summary>
        static SettingsDataAccess()
        {
            SettingTableDefinition = new SettingTable(ConfigurationFileManager.NorneniaDbSchemaDot + "Setting");
        }


        /// <summary>
        /// Returns the opening SQL text of a derived table named res that filters on Level; the SQL
        /// Server variant wraps Level in brackets. Callers place it at the end of the command text.
        /// </summary>
        private static string OneRow(NorneniaDBCommand cmd)
        {
            if (cmd.IsMSSQL)
            {
                return "([Level] in (select distinct res.Level from (";
            }

            return "(Level in (select distinct res.Level from (";
        }

        /// <summary>
        /// Returns the closing SQL text that refers to res.rn; both database branches return
        /// identical text.
        /// </summary>
        private static string ItemSize(NorneniaDBCommand cmd)
        {
            if (cmd.IsMSSQL)
            {
                return ") res where res.rn=1))";
            }

            return ") res where res.rn=1))";
        }


        /// <summary>
        /// Builds a Setting from the current reader row by ordinal, so it depends on the select
        /// list starting with the Setting table's fifteen columns in declaration order: Id at 0,
        /// Name at 1, Level at 2, and so on up to Enabled at 14. Level is read as an int and cast
        /// to SettingsLevel without a range check.
        /// </summary>
        static Setting SafeAssembly(IDataReader reader)
        {
            int col = -1;
            // col starts at -1 and each read uses the pre-incremented value, so the first read is
            // ordinal 0 and the last, Enabled, is ordinal 14.
            int id = reader.ConvertValue<int>(col = col + 1);

            Setting res = new Setting(id)
            {
                Name = reader.GetValue<string>(col = col + 1),
                Level = (SettingsLevel)reader.ConvertValue<int>(col = col + 1),
                TenantId = reader.ConvertValue<int>(col = col + 1),
                HierarchyId = reader.ConvertValue<int>(col = col + 1),
                SiteId = reader.ConvertValue<int>(col = col + 1),
                FormatId = reader.ConvertValue<int>(col = col + 1),
                ItemUri = reader.GetValue<string>(col = col + 1),
                UserId = reader.ConvertValue<int>(col = col + 1),
                Reason = reader.GetValue<string>(col = col + 1),                
                Modified = reader.GetValue<DateTime>(col = col + 1),
                ModifiedBy = reader.ConvertValue<int>(col = col + 1),
                OverrideGroup = reader.ConvertValue<int>(col = col + 1),
                Value = reader.GetValue<string>(col = col + 1),
                Enabled = reader.ConvertValue<bool>(col = col + 1),
            };

            return res;
        }

        /// <summary>
        /// Same positional mapping as SafeAssembly, but it produces a LoaderSetting; any change to
        /// the column order must be made in both methods.
        /// </summary>
        static LoaderSetting LoaderAssembly(IDataReader reader)
        {
            int col = -1;
            int id = reader.ConvertValue<int>(col = col + 1);

            LoaderSetting res = new LoaderSetting(id)
            {
                Name = reader.GetValue<string>(col = col + 1),
                Level = (SettingsLevel)reader.ConvertValue<int>(col = col + 1),
                TenantId = reader.ConvertValue<int>(col = col + 1),
                HierarchyId = reader.ConvertValue<int>(col = col + 1),
                SiteId = reader.ConvertValue<int>(col = col + 1),
                FormatId = reader.ConvertValue<int>(col = col + 1),
                ItemUri = reader.GetValue<string>(col = col + 1),
                UserId = reader.ConvertValue<int>(col = col + 1),
                Reason = reader.GetValue<string>(col = col + 1),
                Modified = reader.GetValue<DateTime>(col = col + 1),
                ModifiedBy = reader.ConvertValue<int>(col = col + 1),
                OverrideGroup = reader.ConvertValue<int>(col = col + 1),
                Value = reader.GetValue<string>(col = col + 1),
                Enabled = reader.ConvertValue<bool>(col = col + 1),
            };

            return res;
        }

        /// <summary>
        /// Shared, static column and table metadata, assigned once in the static constructor and
        /// only read afterwards.
        /// </summary>
        static SettingTable SettingTableDefinition;

        private string HierarchyCondition(NorneniaDBCommand curCmd, int tenantid, int hierarchyId, int siteid, int formatid,
            int userid, string itemUri)
        {
            StringBuilder res = new StringBuilder();

            WebCondition(res, curCmd, SettingTableDefinition.TenantId, tenantid);
            WebCondition(res, curCmd, SettingTableDefinition.HierarchyId, hierarchyId);
            WebCondition(res, curCmd, SettingTableDefinition.SiteId, siteid);
            WebCondition(res, curCmd, SettingTableDefinition.FormatId, formatid);
            WebCondition(res, curCmd, SettingTableDefinition.UserId, userid);
            ItemUriWhere(res, curCmd, itemUri);

            return res.ToString();
        }

        /// <summary>
        /// Adds an Enabled = 1 filter only when onlyEnabled is true. When it is false, the command
        /// gets no Enabled parameter and disabled rows are included.
        /// </summary>
        private string enabledCondition(NorneniaDBCommand curCmd, bool onlyEnabled)
        {
            if (onlyEnabled)
            {
                return string.Format("and {0} = {1}", SettingTableDefinition.Enabled.Name, curCmd.AddParameterIn(SettingTableDefinition.Enabled, 1));
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Like HierarchyCondition, but an id below 0 drops that column from the filter entirely.
        /// For example, tenantid -1 with siteid 3 filters only SiteId (3 or 0) together with the
        /// remaining ids.
        /// </summary>
        private string HierarchyCondition2(NorneniaDBCommand curCmd, int tenantid, int hierarchyId, int siteid, int formatid,
            int userid, string itemUri)
        {
            StringBuilder res = new StringBuilder();

            OptionalWebCondition(res, curCmd, SettingTableDefinition.TenantId, tenantid);
            OptionalWebCondition(res, curCmd, SettingTableDefinition.HierarchyId, hierarchyId);
            OptionalWebCondition(res, curCmd, SettingTableDefinition.SiteId, siteid);
            OptionalWebCondition(res, curCmd, SettingTableDefinition.FormatId, formatid);
            OptionalWebCondition(res, curCmd, SettingTableDefinition.UserId, userid);
            ItemUriWhere(res, curCmd, itemUri);

            return res.ToString();
        }

        /// <summary>
        /// Same id handling as HierarchyCondition2. An itemUri of "*" leaves ItemUri unfiltered;
        /// any other value goes through ItemUriWhere.
        /// </summary>
        private string HierarchyCondition3(NorneniaDBCommand curCmd, int tenantid, int hierarchyId, int siteid, int formatid,
            int userid, string itemUri)
        {
            StringBuilder res = new StringBuilder();

            OptionalWebCondition(res, curCmd, SettingTableDefinition.TenantId, tenantid);
            OptionalWebCondition(res, curCmd, SettingTableDefinition.HierarchyId, hierarchyId);
            OptionalWebCondition(res, curCmd, SettingTableDefinition.SiteId, siteid);
            OptionalWebCondition(res, curCmd, SettingTableDefinition.FormatId, formatid);
            OptionalWebCondition(res, curCmd, SettingTableDefinition.UserId, userid);

            if (!string.Equals("*", itemUri))
            {
                ItemUriWhere(res, curCmd, itemUri);
            }

            return res.ToString();
        }

        

        /// <summary>
        /// Uses a negative id to mean "no filter on this column". For id 0 and above it delegates
        /// to WebCondition, so 0 still matches exactly 0.
        /// </summary>
        private void OptionalWebCondition(StringBuilder res, NorneniaDBCommand curCmd, ColumnInfo column, int id)
        {
            if (id >= 0)
            {
                WebCondition(res, curCmd, column, id);
            }
        }

        /// <summary>
        /// With i == 0 it appends an exact match on 0. Any other value, including a negative one,
        /// appends a match on that value OR 0, so rows stored with 0 act as the fallback for every
        /// specific id. For example, i = 5 selects rows with 5 and rows with 0.
        /// </summary>
        private void WebCondition(StringBuilder sb, NorneniaDBCommand cmd, ColumnInfo c, int i)
        {
            if (i == 0)
            {
                sb.AppendFormat("and {0} = {1}",
                    c.Name,
                    cmd.AddParameterIn(c, i)
                    );
            }
            else
            {
                StringBuilder w = sb.AppendFormat("and ({0} = {1} or {0}=0)",
                    c.Name,
                    cmd.AddParameterIn(c, i));
            }
        }

        /// <summary>
        /// Handles three cases. "*" adds nothing. Null or empty restricts to rows whose ItemUri is
        /// null. Any other value accepts an exact ItemUri match or a null ItemUri, so item-less
        /// rows act as the fallback. The parameter is added only in the third case.
        /// </summary>
        private void ItemUriWhere(StringBuilder sb, NorneniaDBCommand cmd, string i)
        {
            if (i == "*")
            {
                return;
            }

            if (String.IsNullOrEmpty(i))
            {
                sb.AppendFormat("and {0} is null",
                    SettingTableDefinition.ItemUri.Name
                );
                return;
            }

            StringBuilder w = sb.AppendFormat("and ({0} = {1} or {0} is null)",
                    SettingTableDefinition.ItemUri.Name,
                    cmd.AddParameterIn(SettingTableDefinition.ItemUri, i),
                    ItemSize(cmd)
                );
        }

        /// <summary>
        /// Null or empty adds nothing. Otherwise it appends an exact ItemUri equality with a bound
        /// parameter, followed by the text from ItemSize.
        /// </summary>
        private void ItemUriCondition(StringBuilder sb, NorneniaDBCommand cmd, string i)
        {
            if (!String.IsNullOrEmpty(i))
            {
                StringBuilder w = sb.AppendFormat("and {0} = {1} {2}",
                    SettingTableDefinition.ItemUri.Name,
                    cmd.AddParameterIn(SettingTableDefinition.ItemUri, i),
                    ItemSize(cmd));
            }
        }

        /// <summary>
        /// Appends an unconditional exact equality for the column and binds the value, even when
        /// the value is 0 or negative.
        /// </summary>
        private void Initialised(StringBuilder sb, NorneniaDBCommand cmd, ColumnInfo c, int i)
        {
            sb.AppendFormat("and {0} = {1}",
                c.Name,
                cmd.AddParameterIn(c, i));
        }

        /// <summary>
        /// Filters only for ids greater than 0; 0 and negative values leave the column
        /// unconstrained and bind no parameter.
        /// </summary>
        private void WebConditionZero(StringBuilder res, NorneniaDBCommand curCmd, ColumnInfo column, int id)
        {
            if (id > 0)
            {
                res.AppendFormat("and {0} = {1}",
                    column.Name,
                    curCmd.AddParameterIn(column, id));
            }
        }


        /// <summary>
        /// Exact ItemUri matching: null or empty requires a null ItemUri, and any other value
        /// requires equality. Unlike ItemUriWhere, null ItemUri rows are not accepted as a
        /// fallback, and "*" is treated as a literal value.
        /// </summary>
        private void Where(StringBuilder sb, NorneniaDBCommand cmd, string i)
        {
            if (String.IsNullOrEmpty(i))
            {
                sb.AppendFormat("and {0} is null",
                    SettingTableDefinition.ItemUri.Name);
            }
            else
            {
                StringBuilder w = sb.AppendFormat("and {0} = {1}",
                    SettingTableDefinition.ItemUri.Name,
                    cmd.AddParameterIn(SettingTableDefinition.ItemUri, i));
            }
        }
        /// <summary>
        /// Appends an exact Level equality, binding the enum as its int value.
        /// </summary>
        private void InitialisedLevel(StringBuilder str, NorneniaDBCommand cmd, SettingsLevel i)
        {
            StringBuilder w = str.AppendFormat("and {0} = {1}",
                SettingTableDefinition.Level.Name,
                cmd.AddParameterIn(SettingTableDefinition.Level, (int)i));
        }

        /// <summary>
        /// Builds a fully exact filter: Level and all five id columns compared with =, plus exact
        /// or null ItemUri through Where. Because the ids default to 0, omitted arguments match
        /// only rows stored with 0 in those columns.
        /// </summary>
        private string WhereLevel(NorneniaDBCommand cmd, SettingsLevel i, int tenantid = 0, int hierarchyId = 0, int siteid = 0,
            int formatid = 0, int userid = 0, string itemUriLikeString = null)
        {
            StringBuilder sb = new StringBuilder();

            Initialised(sb, cmd, SettingTableDefinition.Level, (int)i);

            Initialised(sb, cmd, SettingTableDefinition.TenantId, tenantid);
            Initialised(sb, cmd, SettingTableDefinition.HierarchyId, hierarchyId);
            Initialised(sb, cmd, SettingTableDefinition.SiteId, siteid);
            Initialised(sb, cmd, SettingTableDefinition.FormatId, formatid);
            Initialised(sb, cmd, SettingTableDefinition.UserId, userid);

            Where(sb, cmd, itemUriLikeString);

            return sb.ToString();
        }

        /// <summary>
        /// Returns the Value of the highest-priority matching row as a string. Ordering is by Level
        /// ascending, then HierarchyId descending, so among scope matches from HierarchyCondition a
        /// lower Level wins, and within a Level a higher HierarchyId wins. The Enabled column is
        /// not filtered here.
        /// </summary>
        public string GetValue(string name, int tenantid = 0, int hierarchyId = 0, int siteid = 0, int formatid = 0,
            int userid = 0, string itemUri = null, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    curCmd.FormatCommandText(
                    "SELECT Value FROM {0} WHERE {1} {2} ORDER BY Level, HierarchyId DESC {3}",
                    SettingTableDefinition.TableName,
                    curCmd.AddParameterIn(SettingTableDefinition.Name, name),
                    HierarchyCondition(curCmd, tenantid, hierarchyId, siteid, formatid, userid, itemUri),
                    OneRow(curCmd));

                    // A null, DBNull or non-string scalar becomes null through "as", so callers
                    // cannot tell "no row" apart from "null value".
                    string res = curCmd.ExecuteScalar() as string;

                    return res;
                }
            }
        }

        /// <summary>
        /// Runs one prepared query once per name and returns name-to-value pairs. Scope filters are
        /// bound once, and only the Name parameter changes between executions. An empty names
        /// sequence yields an empty dictionary, and a duplicate name simply overwrites its earlier
        /// entry.
        /// </summary>
        public Dictionary<string, string> GetValues(IEnumerable<string> names, int tenantid = 0, int hierarchyId = 0, int siteid = 0, int formatid = 0,
            int userid = 0, string itemUri = null, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    // The Name parameter is created with a "*" value only so that it exists before
                    // Prepare; the loop replaces that value before every execution.
                    curCmd.FormatCommandText(
                    "SELECT Value FROM {0} WHERE {1} {2} ORDER BY Level, HierarchyId DESC {3}",
                    SettingTableDefinition.TableName,
                    curCmd.AddParameterIn(SettingTableDefinition.Name, "*"),
                    HierarchyCondition(curCmd, tenantid, hierarchyId, siteid, formatid, userid, itemUri),
                    OneRow(curCmd));

                    // Preparing once lets the loop reuse the same command text and parameter set
                    // for every name.
                    curCmd.Prepare();

                    Dictionary<string, string> res = new Dictionary<string, string>();

                    foreach (string name in names)
                    {
                        // The parameter is looked up by the column's name, which must equal the
                        // name AddParameterIn gave the Name parameter.
                        curCmd.SetParamValue(SettingTableDefinition.Name.Name, name);
                        string val = curCmd.ExecuteScalar() as string;
                        // Names with no match are still added to the dictionary, with a null
                        // value.
                        res[name] = val;
                    }

                    return res;

                }
            }
        }

        /// <summary>
        /// For each requested name, collects every enabled matching row whose Level is at least
        /// maxLevel into one CascadingSetting, using HierarchyCondition2 so that negative ids skip
        /// their filter. Each row is left-joined to the Hierarchy4UserSetting table on UserId, and
        /// the join result drives the ReadOnly flag. The command is prepared once and re-executed
        /// per name.
        /// </summary>
        public List<CascadingSetting> GetAllSettings(IEnumerable<string> names, SettingsLevel maxLevel, int forUser, int tenantid = 0, int hierarchyId = 0, int siteid = 0, int formatid = 0,
            int userid = 0, string itemUri = null, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    // Produces the schema-qualified join table name from the {0} placeholder. The
                    // AddParameterIn call still adds a ForUser parameter to the command, because
                    // arguments are evaluated even when the format string does not use them.
                    var hierarchySettingTable = string.Format("{0}.Hierarchy4UserSetting",
                        ConfigurationFileManager.NorneniaDbSchema,
                        curCmd.AddParameterIn("ForUser", SettingTableDefinition.UserId, forUser));
                    
                    // The select list is s.* followed by DontExport and GroupId. DontExport is 1
                    // when no joined row exists for the setting's UserId, and 0 otherwise.
                    curCmd.FormatCommandText(
                    "SELECT s.*, case when h.UserId is null then 1 else 0 end as [DontExport], GroupId FROM {0} s left join {1} h on s.UserId = h.UserId WHERE {2} and [Level] >= {3} {4} {5} ORDER BY Level, HierarchyId DESC {6}",
                    SettingTableDefinition.TableName,
                    hierarchySettingTable,
                    curCmd.AddParameterIn(SettingTableDefinition.Name, "*"),
                    curCmd.AddParameterIn(SettingTableDefinition.Level, (int)maxLevel),
                    enabledCondition(curCmd, true),
                    HierarchyCondition2(curCmd, tenantid, hierarchyId, siteid, formatid, userid, itemUri),
                    OneRow(curCmd));

                    curCmd.Prepare();

                    List<CascadingSetting> res = new List<CascadingSetting>();

                    foreach (string name in names)
                    {
                        // Every requested name gets an entry, even when no rows match; in that
                        // case Settings is an empty list and ReadOnly keeps its initial value.
                        CascadingSetting tmp = new CascadingSetting();
                        tmp.Name = name;
                        tmp.Settings = new List<Setting>();

                        curCmd.SetParamValue(SettingTableDefinition.Name.Name, name);

                        using (IDataReader reader = curCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Setting set = SafeAssembly(reader);
                                // Ordinal 15 is DontExport, the column immediately after the
                                // fifteen Setting columns (0 to 14) that SafeAssembly consumes.
                                int dontExport = reader.ReadNumeric(15, 0);

                                // Once one row has a joined user (DontExport 0), ReadOnly stays
                                // true for that name. For example, rows with DontExport 1, 0, 1
                                // leave ReadOnly false, then true, then still true.
                                if (!tmp.ReadOnly)
                                {
                                    tmp.ReadOnly = (dontExport == 0);
                                }

                                tmp.Settings.Add(set);
                            }
                        }

                        res.Add(tmp);
                    }

                    return res;

                }
            }
        }

        /// <summary>
        /// Returns the first row of the cascading lookup (HierarchyCondition), ordered by Level
        /// then HierarchyId descending, mapped to a Setting, or null when nothing matches. By
        /// default only enabled rows are considered.
        /// </summary>
        public Setting GetSetting(string name, int tenantid = 0, int hierarchyId = 0, int siteid = 0, int formatid = 0,
            int userid = 0, string itemUri = null, Boolean onlyEnabled = true, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    curCmd.FormatCommandText("SELECT * FROM {0} WHERE {1} {2} {3} ORDER BY Level, HierarchyId DESC {4}",
                        SettingTableDefinition.TableName,
                        curCmd.AddParameterIn(SettingTableDefinition.Name, name),
                        enabledCondition(curCmd, onlyEnabled),
                        HierarchyCondition(curCmd, tenantid, hierarchyId, siteid, formatid, userid, itemUri),
                        OneRow(curCmd));

                    // SingleRow limits the reader to one row, so only the first row in ORDER BY
                    // order is ever mapped.
                    using (IDataReader reader = curCmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.Read())
                        {
                            return SafeAssembly(reader);
                        }
                        else
                        {
                            return null;
                        }
                    }

                    }
                }
        }

        /// <summary>
        /// Looks up one row by its Id alone, with no Enabled or scope filter; returns null when the
        /// Id does not exist.
        /// </summary>
        public Setting GetSettingById(int id, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    curCmd.FormatCommandText("SELECT * FROM {0} WHERE {1}",
                        SettingTableDefinition.TableName,
                        curCmd.AddParameterIn(SettingTableDefinition.Id, id));

                    using (IDataReader reader = curCmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.Read())
                        {
                            return SafeAssembly(reader);
                        }
                        else
                        {
                            return null;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Same query shape as GetSetting, but every scope column must match exactly. With the
        /// default arguments, only rows where all five ids are 0 and ItemUri is null qualify.
        /// </summary>
        public Setting GetSettingExact(string name, int tenantid = 0, int hierarchyId = 0, int siteid = 0, int formatid = 0,
            int userid = 0, string itemUri = null, Boolean onlyEnabled = true, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    StringBuilder sb = new StringBuilder();

                    // Initialised adds equality even for 0, so a 0 argument never acts as a
                    // wildcard here, unlike in HierarchyCondition.
                    Initialised(sb, curCmd, SettingTableDefinition.TenantId, tenantid);
                    Initialised(sb, curCmd, SettingTableDefinition.HierarchyId, hierarchyId);
                    Initialised(sb, curCmd, SettingTableDefinition.SiteId, siteid);
                    Initialised(sb, curCmd, SettingTableDefinition.FormatId, formatid);
                    Initialised(sb, curCmd, SettingTableDefinition.UserId, userid);
                    Where(sb, curCmd, itemUri);

                    curCmd.FormatCommandText("SELECT * FROM {0} WHERE {1} {2} {3} ORDER BY Level, HierarchyId DESC {4}",
                        SettingTableDefinition.TableName,
                        curCmd.AddParameterIn(SettingTableDefinition.Name, name),
                        enabledCondition(curCmd, onlyEnabled),
                        sb,
                        OneRow(curCmd));

                    using (IDataReader reader = curCmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.Read())
                        {
                            return SafeAssembly(reader);
                        }
                        else
                        {
                            return null;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns one row whose UserId is 0 or -1 and also appears among the UserId values linked
        /// to the given userid in rpt_basic_group_user. Tenant, hierarchy, site and format use the
        /// Optional filter, so negative ids skip it and other values also accept 0. The item URI
        /// follows ItemUriWhere.
        /// </summary>
        public Setting GetSettingDeny(string name, int userid, int tenantid = 0, int hierarchyId = 0, int siteid = 0,
            int formatid = 0, string itemUri = null, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    StringBuilder sb = new StringBuilder();

                    OptionalWebCondition(sb, curCmd, SettingTableDefinition.TenantId, tenantid);
                    OptionalWebCondition(sb, curCmd, SettingTableDefinition.HierarchyId, hierarchyId);
                    OptionalWebCondition(sb, curCmd, SettingTableDefinition.SiteId, siteid);
                    OptionalWebCondition(sb, curCmd, SettingTableDefinition.FormatId, formatid);
                    ItemUriWhere(sb, curCmd, itemUri);

                    // Both UserId clauses must hold at the same time, so only rows with UserId 0
                    // or -1 that also appear in the group-user subquery qualify.
                    sb.Append(" and UserId in (0,-1)");
                    sb.Append(" and UserId in (select UserId from [rpt_basic_group_user] where ");
                    // Only placeholder {1} is used, so the schema argument has no effect on the
                    // text; the given userid is bound as the user_id comparison value.
                    StringBuilder sbu = sb.AppendFormat("[user_id] = {1}) ",
                        ConfigurationFileManager.NorneniaDbSchema,
                        curCmd.AddParameterIn(SettingTableDefinition.UserId, userid));
                    
                    // This query has no ORDER BY, so the query itself does not determine which
                    // qualifying row SingleRow returns.
                    curCmd.FormatCommandText("SELECT * FROM {0} WHERE {1} {2} {3}",
                        SettingTableDefinition.TableName,
                        curCmd.AddParameterIn(SettingTableDefinition.Name, name),
                        sb,
                        OneRow(curCmd));

                    using (IDataReader reader = curCmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.Read())
                        {
                            return SafeAssembly(reader);
                        }
                        else
                        {
                            return null;
                        }
                    }

                    }
                }
        }

        /// <summary>
        /// Returns all matching rows in Level, then HierarchyId descending, order. The defaults of
        /// -1 and "*" mean each scope column is unfiltered unless the caller passes 0 or above, or
        /// a specific item URI.
        /// </summary>
        public List<Setting> GetSettingAll(string name, int tenantid = -1, int hierarchyId = -1, int siteid = -1, int formatid = -1,
            int userid = -1, string itemUri = "*", Boolean onlyEnabled = true, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    curCmd.FormatCommandText(
                    "SELECT * FROM {0} WHERE {1} {2} {3} ORDER BY Level, HierarchyId DESC {4}",
                    SettingTableDefinition.TableName,
                    curCmd.AddParameterIn(SettingTableDefinition.Name, name),
                    enabledCondition(curCmd, onlyEnabled),
                    HierarchyCondition2(curCmd, tenantid, hierarchyId, siteid, formatid, userid, itemUri),
                    OneRow(curCmd));

                    List<Setting> res = new List<Setting>();

                    using (IDataReader reader = curCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            res.Add(SafeAssembly(reader));
                        }

                    }

                    return res;
                }
            }
        }

        /// <summary>
        /// Saves into the default Setting table by passing a null schema; returns the row's Id.
        /// </summary>
        public int SetSetting(Setting setting, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            return SetSetting(setting, dbConn, dbTran, null);
        }

        /// <summary>
        /// Saves the setting and returns its Id. A non-zero Id is first tried as an UPDATE of every
        /// column. If that changes no rows, or if Id is 0, an INSERT creates a new row with a
        /// database-generated key. For example, Id 42 that does not exist gets inserted under a new
        /// key, and that new key is returned instead of 42.
        /// </summary>
        private int SetSetting(Setting setting, NorneniaDBConnection dbConn, IDbTransaction dbTran, string schema)
        {
            // A non-empty schema redirects the write to "<schema>.Setting"; null or empty uses the
            // configured table.
            string table = string.IsNullOrEmpty(schema) ? SettingTableDefinition.TableName : schema + ".Setting";
            DBConnectionLogger dbconnLogger = dbConn as DBConnectionLogger;
            bool dbconnLoggerIsOk = (dbconnLogger != null);

            // Exactly one of the two contexts is created, depending on whether dbConn is a
            // DBConnectionLogger; the other is null, which a using statement accepts.
            using (DBContextLogger loggerConnection = (dbconnLoggerIsOk ? ConfigurationFileManager.CreateOrShareConnectionLogger(dbconnLogger, dbTran, true) : null))
            using (DBContext currentConnection = (dbconnLoggerIsOk ? null : ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true)))
            {
                if (setting.Id != 0)
                {
                    // When loggerConnection is null, the ?. chain yields null and the ?? falls
                    // back to the plain connection's update command.
                    using (var upCmd = loggerConnection?.Connection.CreateUpdateLogger(loggerConnection.Transaction, table)
                                       ?? currentConnection.Connection.CreateUpdate(currentConnection.Transaction, table))
                    {
                        upCmd.AddCondition(SettingTableDefinition.Id, "=", setting.Id);
                        upCmd.AddSet(SettingTableDefinition.Name, setting.Name);
                        upCmd.AddSet(SettingTableDefinition.Level, setting.Level);
                        upCmd.AddSet(SettingTableDefinition.TenantId, setting.TenantId);
                        upCmd.AddSet(SettingTableDefinition.HierarchyId, setting.HierarchyId);
                        upCmd.AddSet(SettingTableDefinition.SiteId, setting.SiteId);
                        upCmd.AddSet(SettingTableDefinition.FormatId, setting.FormatId);
                        upCmd.AddSet(SettingTableDefinition.ItemUri, setting.ItemUri);
                        upCmd.AddSet(SettingTableDefinition.UserId, setting.UserId);
                        upCmd.AddSet(SettingTableDefinition.Reason, setting.Reason);
                        upCmd.AddSet(SettingTableDefinition.Modified, setting.Modified);
                        upCmd.AddSet(SettingTableDefinition.ModifiedBy, setting.ModifiedBy);
                        upCmd.AddSet(SettingTableDefinition.OverrideGroup, setting.OverrideGroup);
                        upCmd.AddSet(SettingTableDefinition.Value, setting.Value);
                        upCmd.AddSet(SettingTableDefinition.Enabled, setting.Enabled);

                        int updated = upCmd.Execute();

                        // When no row was updated, the method leaves this block without committing
                        // and continues to the insert.
                        if (updated > 0)
                        {
                            if (dbconnLoggerIsOk)
                            {
                                loggerConnection.Commit();
                            }
                            else
                            {
                                currentConnection.Commit();
                            }

                            return setting.Id;
                        }
                    }
                }

                // The Id column is not written; its value comes from the auto-key parameter, so
                // the setting's own Id is ignored on insert.
                using (var inCmd = loggerConnection?.Connection.CreateInsertLogger(loggerConnection.Transaction, table)
                                   ?? currentConnection.Connection.CreateInsert(currentConnection.Transaction, table))
                {
                    // Registers Id as the generated-key output, using the column's DbType and
                    // length from the table definition.
                    inCmd.SetAutoKeyParameter(SettingTableDefinition.Id.Name, SettingTableDefinition.Id.DataType, SettingTableDefinition.Id.Len1);
                    inCmd.AddValue(SettingTableDefinition.Name, setting.Name);
                    inCmd.AddValue(SettingTableDefinition.Level, setting.Level);
                    inCmd.AddValue(SettingTableDefinition.TenantId, setting.TenantId);
                    inCmd.AddValue(SettingTableDefinition.HierarchyId, setting.HierarchyId);
                    inCmd.AddValue(SettingTableDefinition.SiteId, setting.SiteId);
                    inCmd.AddValue(SettingTableDefinition.FormatId, setting.FormatId);
                    inCmd.AddValue(SettingTableDefinition.ItemUri, setting.ItemUri);
                    inCmd.AddValue(SettingTableDefinition.UserId, setting.UserId);
                    inCmd.AddValue(SettingTableDefinition.Reason, setting.Reason);
                    inCmd.AddValue(SettingTableDefinition.Modified, setting.Modified);
                    inCmd.AddValue(SettingTableDefinition.ModifiedBy, setting.ModifiedBy);
                    inCmd.AddValue(SettingTableDefinition.OverrideGroup, setting.OverrideGroup);
                    inCmd.AddValue(SettingTableDefinition.Value, setting.Value);
                    inCmd.AddValue(SettingTableDefinition.Enabled, setting.Enabled);

                    int inserted = inCmd.Execute();
                    // AutoKeyValue is converted to int after Execute; Convert.ToInt32 turns a null
                    // value into 0.
                    int autoInc = Convert.ToInt32(inCmd.AutoKeyValue);

                    if (dbconnLoggerIsOk)
                    {
                        loggerConnection.Commit();
                    }
                    else
                    {
                        currentConnection.Commit();
                    }
                    return autoInc;

                }
            }
        }

        /// <summary>
        /// Deletes rows with the given name and level, using HierarchyCondition3 scope rules. A
        /// negative id skips that column, 0 matches only 0, and a positive id also deletes the
        /// generic rows stored with 0; for example, siteid 5 removes SiteId 5 and SiteId 0 rows.
        /// With itemUri "*", ItemUri is ignored; with null, only null-ItemUri rows match; any other
        /// value also matches null-ItemUri rows.
        /// </summary>
        public void Delete(string name, SettingsLevel level, int tenantid, int hierarchyId, int siteid, int formatid,
            int userid, string itemUriLikeString, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    curCmd.FormatCommandText(
                        "DELETE FROM {0} WHERE {1} and {2} {3}",
                        SettingTableDefinition.TableName,
                        curCmd.AddParameterIn(SettingTableDefinition.Name, name),
                        curCmd.AddParameterIn(SettingTableDefinition.Level, (int)level),
                        HierarchyCondition3(curCmd, tenantid, hierarchyId, siteid, formatid, userid, itemUriLikeString));

                    int deleted = curCmd.ExecuteNonQuery();
                    currentConnection.Commit();
                }
            }
        }

        /// <summary>
        /// Deletes only rows whose level, ids and item URI all match exactly, through WhereLevel.
        /// Returns true when at least one row was removed.
        /// </summary>
        public bool DeleteExact(string name, SettingsLevel level, int tenantid, int hierarchyId, int siteid, int formatid,
            int userid, string itemUri, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    curCmd.FormatCommandText(
                        "DELETE FROM {0} WHERE {1} {2}",
                        SettingTableDefinition.TableName,
                        curCmd.AddParameterIn(SettingTableDefinition.Name, name),
                        WhereLevel(curCmd, level, tenantid, hierarchyId, siteid, formatid, userid, itemUri));

                    int deleted = curCmd.ExecuteNonQuery();
                    currentConnection.Commit();
                    return deleted > 0;
                }
            }
        }

        /// <summary>
        /// Deletes by name, tenant and level only, binding each as a parameter. All other scope
        /// columns are left unconstrained.
        /// </summary>
        public void DeleteDependendLevels(string name, SettingsLevel level, int tenantid, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    curCmd.FormatCommandText(
                        "DELETE FROM {0} WHERE {1} and {2} and {3}",
                        SettingTableDefinition.TableName,
                        curCmd.AddParameterIn(SettingTableDefinition.Name, name),
                        curCmd.AddParameterIn(SettingTableDefinition.TenantId, tenantid),
                        curCmd.AddParameterIn(SettingTableDefinition.Level, (int)level));

                    int deleted = curCmd.ExecuteNonQuery();
                    currentConnection.Commit();
                }
            }
        }


        /// <summary>
        /// Deletes rows of one name and level in which only positive ids and a non-empty item URI
        /// constrain the scope; 0 or negative ids and an empty item URI leave their columns open. A
        /// non-negative allowedGroup adds a check through the schema's is_in_allowed_group function
        /// on OverrideGroup.
        /// </summary>
        public void DeleteDependendLevels(string name, int allowedGroup, SettingsLevel level, int tenantid, int hierarchyId, int siteid, int formatid, string itemUri, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    StringBuilder sb = new StringBuilder();

                    // WebConditionZero binds nothing for ids of 0 or below, so for example
                    // tenantid 0 deletes across all tenants.
                    WebConditionZero(sb, curCmd, SettingTableDefinition.TenantId, tenantid);
                    WebConditionZero(sb, curCmd, SettingTableDefinition.HierarchyId, hierarchyId);
                    WebConditionZero(sb, curCmd, SettingTableDefinition.SiteId, siteid);
                    WebConditionZero(sb, curCmd, SettingTableDefinition.FormatId, formatid);
                    ItemUriCondition(sb, curCmd, itemUri);

                    // A negative allowedGroup skips the group check entirely.
                    if (allowedGroup >= 0)
                    {
                        sb.AppendFormat("and {0}.[dbo].is_in_allowed_group(OverrideGroup, {1}) = 1",
                        ConfigurationFileManager.NorneniaDbSchema,
                        curCmd.AddParameterIn(SettingTableDefinition.OverrideGroup, allowedGroup));
                    }

                    curCmd.FormatCommandText(
                        "DELETE FROM {0} WHERE {1} and {2} {3}",
                        SettingTableDefinition.TableName,
                        curCmd.AddParameterIn(SettingTableDefinition.Name, name),
                        curCmd.AddParameterIn(SettingTableDefinition.Level, (int)level),
                        sb
                        );

                    int deleted = curCmd.ExecuteNonQuery();
                    currentConnection.Commit();
                }
            }
        }

        /// <summary>
        /// Deletes each id by re-executing one command and commits once after the loop. An empty
        /// sequence deletes nothing but still reaches the commit.
        /// </summary>
        public void DeleteById(IEnumerable<int> ids, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    curCmd.FormatCommandText(
                         "DELETE FROM {0} WHERE {1}",
                         SettingTableDefinition.TableName,
                        curCmd.AddParameterIn(SettingTableDefinition.Id));

                    foreach (int id in ids)
                    {
                        // Index 0 addresses the Id parameter, because it is the only parameter
                        // added to this command.
                        curCmd.SetParamValue(0, id);
                        int deleted = curCmd.ExecuteNonQuery();
                    }

                    currentConnection.Commit();
                }
            }
        }

        /// <summary>
        /// Deletes a single row by Id through the typed delete helper, then commits.
        /// </summary>
        public void DeleteById(int id, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                int deleted = currentConnection.Connection.ExecuteTypedDelete(
                    currentConnection.Transaction,
                    SettingTableDefinition,
                    SettingTableDefinition.Id,
                    id);

                currentConnection.Commit();
            }
        }

        /// <summary>
        /// Deletes every row that references the user, whatever its level or other scope values.
        /// </summary>
        public void DeleteByUserId(int userId, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            // Ids of 0 or below are rejected before any connection is opened, so this method can
            // never bulk-delete the generic UserId 0 rows.
            if (userId <= 0)
            {
                throw new ArgumentException(string.Format("'{0}' is no valid id to delete setting references", userId), "userId");
            }
            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                int deleted = currentConnection.Connection.ExecuteTypedDelete(
                    currentConnection.Transaction,
                    SettingTableDefinition,
                    SettingTableDefinition.UserId,
                    userId);

                currentConnection.Commit();
            }
        }

        /// <summary>
        /// Deletes every row with the given FormatId; ids of 0 or below throw ArgumentException
        /// before any database work.
        /// </summary>
        public void DeleteByFormatId(int formatId, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            if (formatId <= 0)
            {
                throw new ArgumentException(string.Format("'{0}' is no valid id to delete setting references", formatId), "formatId");
            }

            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                int deleted = currentConnection.Connection.ExecuteTypedDelete(
                    currentConnection.Transaction,
                    SettingTableDefinition,
                    SettingTableDefinition.FormatId,
                    formatId);

                currentConnection.Commit();
            }
        }

        /// <summary>
        /// Deletes every row with the given SiteId; ids of 0 or below throw ArgumentException
        /// before any database work.
        /// </summary>
        public void DeleteBySiteId(int siteId, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            if (siteId <= 0)
            {
                throw new ArgumentException(string.Format("'{0}' is no valid id to delete setting references", siteId), "siteId");
            }

            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                int tenantDeleted = currentConnection.Connection.ExecuteTypedDelete(
                    currentConnection.Transaction,
                    SettingTableDefinition,
                    SettingTableDefinition.SiteId,
                    siteId);

                currentConnection.Commit();
            }
        }

        /// <summary>
        /// Deletes rows by site id and item URI, both bound as parameters. Only the item URI is
        /// validated here; siteId is passed through as given.
        /// </summary>
        public void DeleteByItemUri(int siteId, string itemUri, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            // Null or empty is rejected, so this method never targets rows whose ItemUri is null.
            if (String.IsNullOrEmpty(itemUri))
            {
                throw new ArgumentException("No valid itemuri for deleting was provided", "itemUri");
            }

            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {

                    curCmd.FormatCommandText(
                        "DELETE FROM {0} WHERE {1} = {2} {3}",
                        SettingTableDefinition.TableName,
                        curCmd.AddParameterIn(SettingTableDefinition.SiteId, siteId),
                        curCmd.AddParameterIn(SettingTableDefinition.ItemUri, itemUri),
                        ItemSize(curCmd)
                    );

                    int deleted = curCmd.ExecuteNonQuery();
                    currentConnection.Commit();
                }
            }
        }


        /// <summary>
        /// Returns enabled rows with Level, TenantId, SiteId, FormatId and UserId all 0 and a null
        /// ItemUri, mapped as LoaderSetting objects. HierarchyId is not constrained.
        /// </summary>
        public List<LoaderSetting> GetAllDefaultSettings(NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            List<LoaderSetting> res = new List<LoaderSetting>();

            using (DBContext currentConnection = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                using (NorneniaDBCommand curCmd = currentConnection.Connection.CreateCommand(currentConnection.Transaction))
                {
                    StringBuilder sb = new StringBuilder();

                    Initialised(sb, curCmd, SettingTableDefinition.Level, 0);
                    Initialised(sb, curCmd, SettingTableDefinition.TenantId, 0);
                    Initialised(sb, curCmd, SettingTableDefinition.SiteId, 0);
                    Initialised(sb, curCmd, SettingTableDefinition.FormatId, 0);
                    Initialised(sb, curCmd, SettingTableDefinition.UserId, 0);
                    Where(sb, curCmd, null);

                    // "1=1" gives the following "and"-prefixed fragments a predicate to attach to.
                    curCmd.FormatCommandText("SELECT * FROM {0} WHERE 1=1 {1} {2}",
                        SettingTableDefinition.TableName,
                        enabledCondition(curCmd, true),
                        sb
                        );

                    using (IDataReader reader = curCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            res.Add(LoaderAssembly(reader));
                        }
                    }

                    return res;
                }
            }
        }

        /// <summary>
        /// Deletes every row with Level 0, whatever its tenant, site, format, user or item URI
        /// values. This is a wider set than the one GetAllDefaultSettings returns. It runs on the
        /// logging connection type.
        /// </summary>
        public void DeleteAllDefaultSettings(DBConnectionLogger dbConn = null, IDbTransaction dbTran = null)
        {
            using (DBContextLogger currentConnection = ConfigurationFileManager.CreateOrShareConnectionLogger(dbConn, dbTran, true))
            {
                int deleted = currentConnection.Connection.ExecuteTypedDelete(
                    currentConnection.Transaction,
                    SettingTableDefinition,
                    SettingTableDefinition.Level,
                    0);

                currentConnection.Commit();
            }
        }

        /// <summary>
        /// Writes one imported component through the private SetSetting into
        /// "&lt;schema&gt;.Setting". An existing Id is updated, and a missing or zero Id inserts a
        /// new row.
        /// </summary>
        public void ImportSetting(DBConnectionLogger dbConn, IDbTransaction dbTran, string schema, IComponent component, NorneniaUser currentUser = null, HierarchyCommon.LoaderImportArguments loaderImportArguments = null)
        {
            // The direct cast throws InvalidCastException if the component is not a LoaderSetting.
            // A null component passes the cast, and SetSetting then fails when it reads
            // setting.Id.
            LoaderSetting locSet = (LoaderSetting)component;

            int res = SetSetting(locSet, dbConn, dbTran, schema);
        }
    }
}
