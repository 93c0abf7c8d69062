/*
 * Stores and queries links between items in one table, where each row joins a source item URI and
 * eid to a target item URI and eid, together with a tenant, a link type, creator, creation time, a
 * description and two derived simple URIs. Most public methods get a connection context from the
 * optional connection and transaction and build a parameterized command whose text
 * FormatCommandText assembles from the static table description. They then hand it to ExecuteRead,
 * ExecuteReadOne or ExecuteNonQuery. Reads and deletes are scoped by tenant, eid conditions
 * compare case-insensitively, and the link type is an optional extra condition. Two methods return
 * prepared commands for the caller to run repeatedly, SetLink updates or inserts, and
 * FindShortcutRecursion follows chains of links with database-specific recursive SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Nornenia.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using wpcommon;
using AppCore;
using HierarchyModule;

namespace HierarchyModule.ItemLinks
{
    /// <summary>
    /// Holds no per-instance state; the logger and the table description are static, so one
    /// instance can serve any number of calls. Most public methods accept an optional connection
    /// and transaction and create their commands with that context's transaction.
    /// </summary>
    public class ItemLinkDataAccess
    {
        /// <summary>
        /// Maps the current reader row to an ItemLink by position, not by name. col starts at -1
        /// and each ++col reads the next index, so Id is column 0 and Description is column 9. The
        /// SELECT * queries therefore depend on the table's first ten columns being in exactly this
        /// order, and any column after the tenth is ignored. Swapping two of these lines shifts
        /// every later field.
        /// </summary>
        ItemLink ExtractItemLinkFromReader(IDataReader rdr)
        {
            int col = -1;
            var result = new ItemLink();
            result.Id = DBAccess.ConvertValue<int>(rdr, ++col);
            result.TenantId = DBAccess.ConvertValue<int>(rdr, ++col);
            result.SourceItemUri = DBAccess.GetValue<string>(rdr, ++col);
            result.SourceEid = DBAccess.GetValue<string>(rdr, ++col);
            result.TargetItemUri = DBAccess.GetValue<string>(rdr, ++col);
            result.TargetEid = DBAccess.GetValue<string>(rdr, ++col);
            // The stored integer is cast straight to ItemLinkType without a range check, so an
            // unknown number becomes an enum value with no named member.
            result.LinkType = (ItemLinkType)DBAccess.ConvertValue<int>(rdr, ++col);
            result.CreatedBy = DBAccess.ConvertValue<int>(rdr, ++col);
            result.Created = DBAccess.GetValue<DateTime>(rdr, ++col);
            result.Description = DBAccess.GetValue<string>(rdr, ++col);
            return result;
        }

        /// <summary>
        /// Builds a case-insensitive eid test for the given column. A non-empty eid is bound as a
        /// parameter and both sides are wrapped in LOWER, so "AbC" matches a stored "abc". A null
        /// or empty eid yields an IS NULL test instead, which matches only rows whose eid is NULL,
        /// since LOWER of NULL is NULL. The parameter is added to cmd as a side effect, so the
        /// fragment must go into the text of that same command.
        /// </summary>
        string GetWhereConditionWithEidCI(NorneniaDBCommand cmd, string eid, ColumnInfo eidColumnInfo)
        {
            if (string.IsNullOrEmpty(eid))
                return  $"LOWER({eidColumnInfo.Name}) IS NULL";
            return $"LOWER({eidColumnInfo.Name}) = LOWER({cmd.AddParameterIn(eidColumnInfo,eid)})";
        }

        /// <summary>
        /// Returns an equality test on the link-type column with the enum's integer value bound as
        /// a parameter, or an empty string when itemType is null. In the null case no parameter is
        /// added to cmd.
        /// </summary>
        string GetWhereConditionWithType(NorneniaDBCommand cmd, ItemLinkType? itemType)
        {
            if (itemType.HasValue)
                return $"{_dbTableInfo.LinkType.Name} =  {cmd.AddParameterIn(_dbTableInfo.LinkType, (int)itemType.Value)}";
            return "";
        }

        /// <summary>
        /// Runs the command with CommandBehavior.SingleRow and maps at most the first row,
        /// returning null when the query yields nothing. The reader is disposed before either
        /// return.
        /// </summary>
        ItemLink ExecuteReadOne(NorneniaDBCommand cmd)
        {
            using (var rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
            {
                if (rdr.Read())
                    return ExtractItemLinkFromReader(rdr);
            }
            return null;
        }

        /// <summary>
        /// Collects every row into a new list in the order the database returns them. An empty
        /// result gives an empty list, never null.
        /// </summary>
        List<ItemLink> ExecuteRead(NorneniaDBCommand cmd)
        {
            var result = new List<ItemLink>();
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                    result.Add(ExtractItemLinkFromReader(rdr));
            }
            return result;
        }


        static readonly ILog _log = LogManager.GetLogger(typeof(ItemLinkDataAccess));

        /// <summary>
        /// Built once when the class is initialized and shared by every instance. The table name is
        /// the configured schema prefix followed by a name from the packed string table, and the
        /// column definitions come from the nested ItemLinkTable.
        /// </summary>
        static ItemLinkTable _dbTableInfo = new ItemLinkTable(ConfigurationFileManager.NorneniaDbSchemaDot + PackedStringTable.ReadString(132912));

        /// <summary>
        /// Loads one link by id, restricted to the tenant, so an id that belongs to another tenant
        /// returns null just like a missing id.
        /// </summary>
        public ItemLink GetById(int tenantId, int id, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                // The command is created on the context's connection with the context's
                // transaction, so a caller that passes dbConn and dbTran has this read issued
                // within that transaction.
                var cmd = context.Connection.CreateCommand(context.Transaction);
                try
                {
                    // Each AddParameterIn call registers a parameter on cmd and returns its
                    // placeholder text, which FormatCommandText splices into the numbered slots.
                    // Arguments are evaluated left to right, so parameters are added in the order
                    // they appear in the list.
                    cmd.FormatCommandText(@"SELECT * FROM {0} WHERE {1}={2} AND {3}={4}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.Id, id)
                      );

                    return ExecuteReadOne(cmd);
                }
                finally
                {
                    // Disposes the command whether the read returns or throws, as a using block
                    // would.
                    cmd?.Dispose();

                }
            }
        }

        /// <summary>
        /// Lists links leaving one source item for a tenant, built from the exact source URI, the
        /// case-insensitive source eid and the optional link type.
        /// </summary>
        public List<ItemLink> FindForSource(int tenantId, string sourceItemUri, string sourceEid, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null
          , ItemLinkType? itemType = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                var cmd = context.Connection.CreateCommand(context.Transaction);
                try
                {
                    // The type and eid conditions arrive as ready-made SQL fragments rather than
                    // single placeholders, because each helper chooses between different shapes of
                    // condition. They still bind their values as parameters on this cmd.
                    cmd.FormatCommandText(@"SELECT * FROM {0} WHERE {1}={2} AND {3}={4} AND {5} AND {6} ORDER BY {7}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.SourceItemUri, sourceItemUri),
                        GetWhereConditionWithType(cmd, itemType),
                        GetWhereConditionWithEidCI(cmd, sourceEid, _dbTableInfo.SourceEid));

                    return ExecuteRead(cmd);
                }
                finally
                {
                    cmd?.Dispose();

                }
            }
        }

        public List<ItemLink> FindForSourceLike(int tenantId, string sourceItemUri, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null
          , ItemLinkType? itemType = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                // The using block disposes cmd the same way the try/finally does in GetById.
                using (var cmd = context.Connection.CreateCommand(context.Transaction))
                {
                    string sqlText;
                    // IsOracle picks which of two packed SQL texts is used. Both receive the same
                    // four format arguments: table name, tenant placeholder, source URI
                    // placeholder and the type fragment, in that order. Any edit to either text
                    // must keep those slots.
                    if (!context.Connection.IsOracle)
                    {
                        sqlText = PackedStringTable.ReadString(126438);
                    }
                    else
                        sqlText = PackedStringTable.ReadString(126772);
                    cmd.FormatCommandText(sqlText,
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.SourceItemUri, sourceItemUri),
                        GetWhereConditionWithType(cmd, itemType));

                    return ExecuteRead(cmd);
                }
            }
        }

        /// <summary>
        /// Target-side counterpart of FindForSource, built from the tenant, the exact target URI,
        /// the case-insensitive target eid and the optional link type.
        /// </summary>
        public List<ItemLink> FindForTarget(int tenantId, string targetItemUri, string targetEid, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null
          , ItemLinkType? itemType = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                using (var cmd = context.Connection.CreateCommand(context.Transaction))
                {
                    cmd.FormatCommandText(@"SELECT * FROM {0} WHERE {1}={2} AND {3}={4} AND {5} AND {6} ORDER BY {7}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.TargetItemUri, targetItemUri),
                        GetWhereConditionWithType(cmd, itemType),
                        GetWhereConditionWithEidCI(cmd, targetEid, _dbTableInfo.TargetEid));

                    return ExecuteRead(cmd);
                }
            }
        }

        /// <summary>
        /// Preparing for FindForTargetExecute
        /// </summary>
        public NorneniaDBCommand FindForTargetCommand(int tenantId, ItemLinkType linkType, string targetItemUri, NorneniaDBConnection dbConn, IDbTransaction dbTran)
        {
            // Unlike the other methods, this uses dbConn directly, so a connection is required.
            // The returned command belongs to the caller, who must dispose it after the last
            // FindForTargetExecute call. Tenant and link type are fixed for the command's
            // lifetime, and only the target URI changes between runs.
            var cmd = dbConn.CreateCommand(dbTran);
            cmd.FormatCommandText(@"SELECT * FROM {0} WHERE {1}={2} AND {3}={4} AND {5} ORDER BY {6}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.TargetItemUri, targetItemUri),
                        cmd.AddParameterIn(_dbTableInfo.LinkType, (int)linkType));
            return cmd;
        }

        /// <summary>
        /// Reruns a command from FindForTargetCommand after overwriting the parameter registered
        /// for the target URI column, found by that column's name. A loop over many target URIs can
        /// then reuse one command instead of rebuilding the SQL. For example, prepare once for
        /// tenant 5, then call with "a/b" and then "a/c". The command is not disposed here.
        /// </summary>
        public List<ItemLink> FindForTargetExecute(NorneniaDBCommand dbCmd, string targetItemUri)
        {
            dbCmd.SetParamValue(_dbTableInfo.TargetItemUri.Name, targetItemUri);
            return ExecuteRead(dbCmd);
        }

        /// <summary>
        /// Builds the command without running it. Tenant, link type and the case-insensitive target
        /// eid are bound now, while the target URI parameter is added without a value. The caller
        /// owns the command and has to set that value, for example through SetParamValue as
        /// FindForTargetExecute does, before executing it.
        /// </summary>
        public NorneniaDBCommand GetExistsLinkForTargetCmd(int tenantId, string targetEid, ItemLinkType linkType, NorneniaDBConnection dbConn, IDbTransaction dbTran = null)
        {
            var cmd = dbConn.CreateCommand(dbTran);
            cmd.FormatCommandText(@"SELECT {0} FROM {1} WHERE {2}={3} AND {4} AND {5}={6} AND {7}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.TargetItemUri),
                        cmd.AddParameterIn(_dbTableInfo.LinkType, (int)linkType),
                        GetWhereConditionWithEidCI(cmd, targetEid, _dbTableInfo.TargetEid));
            return cmd;
        }

        /// <summary>
        /// Looks up a tenant's links by target using two values derived from targetItemUri,
        /// together with the same eid and optional type conditions as FindForTarget.
        /// </summary>
        public List<ItemLink> FindForTargetChild(int tenantId, string targetItemUri, string targetEid, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null
          , ItemLinkType? itemType = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                using (var cmd = context.Connection.CreateCommand(context.Transaction))
                {
                    cmd.FormatCommandText(@"SELECT * FROM {0} WHERE {1}={2} AND ({3} OR {4}) AND {5} AND {6} ORDER BY {7}",
                                          _dbTableInfo.TableName,
                                          cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                                          cmd.AddParameterIn("1", _dbTableInfo.TargetItemUri, targetItemUri + "*"),
                                          cmd.AddParameterIn("2", _dbTableInfo.TargetItemUri, targetItemUri + "/*"),
                                          GetWhereConditionWithType(cmd, itemType),
                                          GetWhereConditionWithEidCI(cmd, targetEid, _dbTableInfo.TargetEid));

                    return ExecuteRead(cmd);
                }
            }
        }

        /// <summary>
        /// Deletes a tenant's links for one source, using the exact source URI, the
        /// case-insensitive source eid and the optional type. It returns the number of rows the
        /// database reports as affected, which is 0 when nothing matched.
        /// </summary>
        public int DeleteForSource(int tenantId, string sourceItemUri,string sourceEid, ItemLinkType? linkType, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                using (var cmd = context.Connection.CreateCommand(context.Transaction))
                {
                    cmd.FormatCommandText(@"DELETE FROM {0} WHERE {1}={2} AND {3}={4} AND {5} AND {6}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.SourceItemUri, sourceItemUri),
                        GetWhereConditionWithEidCI(cmd, sourceEid, _dbTableInfo.SourceEid),
                        GetWhereConditionWithType(cmd, linkType)                        
                    );
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Target-side twin of the eid-aware DeleteForSource. It uses the tenant, the target URI,
        /// the case-insensitive target eid and the optional type, and returns the affected row
        /// count.
        /// </summary>
        public int DeleteForTarget(int tenantId,string targetItemUri,string targetEid,ItemLinkType? linkType, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                var cmd = context.Connection.CreateCommand(context.Transaction);
                try
                {
                    cmd.FormatCommandText(@"DELETE FROM {0} WHERE {1}={2} AND {3}={4} AND {5} AND {6}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.TargetItemUri, targetItemUri),
                        GetWhereConditionWithEidCI(cmd, targetEid, _dbTableInfo.TargetEid),
                        GetWhereConditionWithType(cmd, linkType)
                     );
                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd?.Dispose();

                }
            }
        }

        /// <summary>
        /// Binds targetUriLikeValue exactly as the caller passes it, so the caller supplies the
        /// complete value. The tenant is always part of the condition, and the type only when
        /// linkType has a value.
        /// </summary>
        public int DeleteForTargetLike(int tenantId, string targetUriLikeValue, ItemLinkType? linkType, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                var cmd = context.Connection.CreateCommand(context.Transaction);
                try
                {
                    cmd.FormatCommandText(@"DELETE FROM {0} WHERE {1}={2} AND {3} AND {4}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.TargetItemUri, targetUriLikeValue),
                        GetWhereConditionWithType(cmd, linkType)
                     );
                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd?.Dispose();

                }
            }
        }

        /// <summary>
        /// Overload without an eid, so no eid condition is added. By contrast, in the eid-aware
        /// overload a null eid restricts the delete to rows whose source eid is NULL.
        /// </summary>
        public int DeleteForSource(int tenantId, string sourceItemUri,ItemLinkType? linkType, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                var cmd = context.Connection.CreateCommand(context.Transaction);
                try
                {
                    cmd.FormatCommandText(@"DELETE FROM {0} WHERE {1}={2} AND {3}={4} AND {5}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.SourceItemUri, sourceItemUri),
                        GetWhereConditionWithType(cmd, linkType)
                      );
                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd?.Dispose();

                }
            }
        }
        
        /// <summary>
        /// Source-side twin of DeleteForTargetLike. The caller supplies the complete source URI
        /// value and gets back the affected row count.
        /// </summary>
        public int DeleteForSourceLike(int tenantId, string sourceUriLikeValue, ItemLinkType? linkType, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                var cmd = context.Connection.CreateCommand(context.Transaction);
                try
                {
                    cmd.FormatCommandText(@"DELETE FROM {0} WHERE {1}={2} AND {3} AND {4}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.SourceItemUri, sourceUriLikeValue),
                        GetWhereConditionWithType(cmd, linkType)
                      );
                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd?.Dispose();

                }
            }
        }

        /// <summary>
        /// Overload without an eid for the target side, so no target eid condition is added.
        /// </summary>
        public int DeleteForTarget(int tenantId, string targetItemUri,ItemLinkType? linkType, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                var cmd = context.Connection.CreateCommand(context.Transaction);
                try
                {
                    cmd.FormatCommandText(@"DELETE FROM {0} WHERE {1}={2} AND {3}={4} AND {5}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.TargetItemUri, targetItemUri),                       
                        GetWhereConditionWithType(cmd, linkType)
                      );
                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd?.Dispose();

                }
            }
        }

        /// <summary>
        /// Matches the full identity of a link: tenant, both URIs exactly, both eids
        /// case-insensitively, plus the optional type. A null eid on either side matches only rows
        /// whose eid is NULL, so callers must pass the stored eids to find links that have them.
        /// </summary>
        public List<ItemLink> Find(int tenantId ,string sourceItemUri, string sourceEid, string targetItemUri, string targetEid, ItemLinkType? linkType, NorneniaDBConnection dbConn=null, IDbTransaction dbTran=null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                var cmd = context.Connection.CreateCommand(context.Transaction);
                try
                {
                    cmd.FormatCommandText(@"SELECT * FROM {0} WHERE {1}={2} AND {3}={4} AND {5} AND {6}={7} AND {8} AND {9}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.SourceItemUri, sourceItemUri),
                        GetWhereConditionWithEidCI(cmd, sourceEid, _dbTableInfo.SourceEid),
                        cmd.AddParameterIn(_dbTableInfo.TargetItemUri, targetItemUri),
                        GetWhereConditionWithEidCI(cmd, targetEid, _dbTableInfo.TargetEid),
                        GetWhereConditionWithType(cmd, linkType));
                    return ExecuteRead(cmd);
                }
                finally
                {
                    cmd?.Dispose();

                }
            }
        }


        /// <summary>
        /// Deletes by the same full identity and the same null-eid rule as Find, and returns the
        /// affected row count.
        /// </summary>
        public int Delete(int tenantId,string sourceItemUri, string sourceEid , string targetItemUri, string targetEid , ItemLinkType? linkType, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                using (var cmd = context.Connection.CreateCommand(context.Transaction))
                {
                    cmd.FormatCommandText(@"DELETE FROM {0} WHERE {1}={2} AND {3}={4} AND {5} AND {6}={7} AND {8} AND {9}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.SourceItemUri, sourceItemUri),
                        GetWhereConditionWithEidCI(cmd, sourceEid, _dbTableInfo.SourceEid),
                        cmd.AddParameterIn(_dbTableInfo.TargetItemUri, targetItemUri),
                        GetWhereConditionWithEidCI(cmd, targetEid, _dbTableInfo.TargetEid),
                        GetWhereConditionWithType(cmd, linkType));
                    return cmd.ExecuteNonQuery();
                }
            }
        }
        

        /// <summary>
        /// Removes one link by id. The tenant condition means an id from another tenant deletes
        /// nothing and returns 0.
        /// </summary>
        public int DeleteById(int tenantId, int id, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                var cmd = context.Connection.CreateCommand(context.Transaction);
                try
                {
                    cmd.FormatCommandText(@"DELETE FROM {0} WHERE {1}={2} AND {3}={4}",
                        _dbTableInfo.TableName,
                        cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                        cmd.AddParameterIn(_dbTableInfo.Id, id)
                      );
                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd?.Dispose();

                }
            }
        }

        /// <summary>
        /// Produces the value stored in the simple URI columns by parsing uri with ItemURI and
        /// taking its SimpleItemUrl. For every type except WobuDocument, a null or empty uri
        /// returns null without parsing. For WobuDocument the uri is always parsed, even when it is
        /// null or empty.
        /// </summary>
        public static string GetSimpleUri(string uri , ItemLinkType linkType)
        {
            if(linkType != ItemLinkType.WobuDocument)
                if (string.IsNullOrEmpty(uri))
                    return null;
            var itemUri = new Nornenia.API.ItemURI(uri);
            return itemUri.SimpleItemUrl;
        }

        /// <summary>
        /// Saves a link keyed on Id. A non-zero Id first tries an UPDATE of that row; if at least
        /// one row is reported, the change is committed and 0 is returned. A zero Id, or an Id that
        /// matches no row, falls through to an INSERT with a generated key, and that key is
        /// returned. For example, an existing Id 42 returns 0, while a missing Id 42 inserts a row
        /// with a new generated key and returns that key.
        /// </summary>
        public int SetLink(ItemLink link, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, true))
            {
                if (link.Id != 0)
                {
                    using (var ub = context.Connection.CreateUpdate(context.Transaction, _dbTableInfo.TableName))
                    {
                        // The row is located by Id alone; every other column, TenantId included,
                        // is overwritten with the link's values.
                        ub.AddCondition(_dbTableInfo.Id, "=", link.Id);
                        ub.AddSet(_dbTableInfo.TenantId, link.TenantId);
                        ub.AddSet(_dbTableInfo.SourceItemUri, link.SourceItemUri);
                        ub.AddSet(_dbTableInfo.SourceEid, link.SourceEid);
                        ub.AddSet(_dbTableInfo.TargetItemUri, link.TargetItemUri);
                        ub.AddSet(_dbTableInfo.TargetEid, link.TargetEid);
                        ub.AddSet(_dbTableInfo.LinkType, link.LinkType);
                        ub.AddSet(_dbTableInfo.CreatedBy, link.CreatedBy);
                        ub.AddSet(_dbTableInfo.Created, link.Created);
                        ub.AddSet(_dbTableInfo.Description, link.Description);
                        // The simple URI columns are recomputed from the current URIs and link
                        // type on every save, so they follow any change to SourceItemUri or
                        // TargetItemUri.
                        ub.AddSet(_dbTableInfo.SourceSimpleUri, GetSimpleUri(link.SourceItemUri, link.LinkType));
                        ub.AddSet(_dbTableInfo.TargetSimpleUri, GetSimpleUri(link.TargetItemUri, link.LinkType));
                        var cnt = ub.Execute();
                        // Commit is reached on this path only when the update changed a row. An Id
                        // with no matching row skips it and continues to the insert below, which
                        // commits on its own.
                        if (cnt > 0)
                        {
                            context.Commit();
                            return 0;
                        }
                    }
                }

                using (var ib = context.Connection.CreateInsert(context.Transaction, _dbTableInfo.TableName))
                {
                    // Registers Id as the generated key using the column's name, type and Len1
                    // length. After Execute, its value is read back through AutoKeyValue.
                    ib.SetAutoKeyParameter(_dbTableInfo.Id.Name, _dbTableInfo.Id.DataType, _dbTableInfo.Id.Len1);
                    ib.AddValue(_dbTableInfo.TenantId, link.TenantId);
                    ib.AddValue(_dbTableInfo.SourceItemUri, link.SourceItemUri);
                    ib.AddValue(_dbTableInfo.SourceEid, link.SourceEid);
                    ib.AddValue(_dbTableInfo.TargetItemUri, link.TargetItemUri);
                    ib.AddValue(_dbTableInfo.TargetEid, link.TargetEid);
                    ib.AddValue(_dbTableInfo.LinkType, link.LinkType);
                    ib.AddValue(_dbTableInfo.CreatedBy, link.CreatedBy);
                    ib.AddValue(_dbTableInfo.Created, link.Created);
                    ib.AddValue(_dbTableInfo.Description, link.Description);
                    ib.AddValue(_dbTableInfo.SourceSimpleUri, GetSimpleUri(link.SourceItemUri, link.LinkType));
                    ib.AddValue(_dbTableInfo.TargetSimpleUri, GetSimpleUri(link.TargetItemUri, link.LinkType));

                    ib.Execute();
                    // The generated key is converted to int before the commit and becomes the
                    // method's result.
                    var result = Convert.ToInt32(ib.AutoKeyValue);
                    context.Commit();
                    return result;
                }
            }
        }

        /// <summary>
        /// Checks whether the tenant's links chain from sourceUri to targetUri, and if so loads the
        /// rows whose ids the recursive query reports. It returns true with found set to those
        /// links, or false with found null when the query gives no ids. The recursive step is
        /// written separately for SQL Server and for other databases. Its scalar result is read as
        /// text and split on commas.
        /// </summary>
        public bool FindShortcutRecursion(int tenantId, string targetUri, string sourceUri, out List<ItemLink> found, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            found = null;
            using (var context = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran))
            {
                using (var cmd = context.Connection.CreateCommand(context.Transaction))
                {
                    // The parameters are created before the SQL text because their placeholder
                    // names are spliced into it.
                    var paramTarget = cmd.AddParameterIn(_dbTableInfo.TargetItemUri, targetUri);
                    var paramSource = cmd.AddParameterIn(_dbTableInfo.SourceItemUri, sourceUri);
                    var paramTenant = cmd.AddParameterIn(_dbTableInfo.TenantId, tenantId);
                    // SQL Server branch: a recursive CTE seeds linksCte with the tenant's links
                    // whose source is sourceUri. It then keeps adding rows whose source equals the
                    // target of a row already reached, staying within the tenant. The final select
                    // returns, as text, the greatest id among reached rows whose target is
                    // targetUri. For example, with links A->B (id 3) and B->C (id 7), source A and
                    // target C, it returns "7".
                    if (cmd.IsMSSQL)
                    {
                        cmd.CommandText = "WITH linksCte as(SELECT CAST(" + _dbTableInfo.Id.Name + " AS NVARCHAR(MAX)) as " + _dbTableInfo.Id.Name + ", " + _dbTableInfo.SourceItemUri.Name + ", " + _dbTableInfo.TargetItemUri.Name + " FROM " + _dbTableInfo.TableName + " WHERE " + _dbTableInfo.SourceItemUri.Name + " = " + paramSource + " AND " + _dbTableInfo.TenantId.Name + " = " + paramTenant + "  UNION ALL " +
                          "SELECT link2.item_link_id, link2.source_item_uri, link2.target_item_uri FROM linksCte as link1 INNER JOIN " + _dbTableInfo.TableName + " link2 on (link1.target_item_uri = link2.source_item_uri AND link2." + _dbTableInfo.TenantId.Name + " = " + paramTenant + ")  ) SELECT CAST(MAX(DISTINCT " + _dbTableInfo.Id.Name + ") as NVARCHAR(MAX)) as " + _dbTableInfo.Id.Name + " FROM linksCte WHERE " + _dbTableInfo.TargetItemUri.Name + " = " + paramTarget;
                    }
                    else
                    {
                        // Other databases: a hierarchical query with CONNECT BY NOCYCLE, where
                        // each step moves to a row whose target equals the previous row's source
                        // within the same tenant. It keeps rows whose target is targetUri and that
                        // pass a REGEXP_LIKE test built from the source path and sourceUri. Their
                        // ids are joined by LISTAGG into one comma-separated string cast to
                        // VARCHAR(4000).
                        cmd.CommandText = "SELECT CAST(MAX(DISTINCT LISTAGG(" + _dbTableInfo.Id.Name + ",',') WITHIN GROUP (ORDER BY " + _dbTableInfo.Id.Name + ") ) as VARCHAR(4000)) as " + _dbTableInfo.Id.Name + " From " + _dbTableInfo.TableName + " WHERE " + _dbTableInfo.TargetItemUri.Name + " = " + paramTarget +
                            " AND REGEXP_LIKE(" + _dbTableInfo.Id.Name + ",SYS_CONNECT_BY_PATH(" + _dbTableInfo.SourceItemUri.Name + ",','), " +
                            paramSource + ") AND " + _dbTableInfo.TenantId.Name + " = " + paramTenant + " CONNECT BY NOCYCLE PRIOR " + _dbTableInfo.SourceItemUri.Name + " = " + _dbTableInfo.TargetItemUri.Name +
                            " AND PRIOR " + _dbTableInfo.TenantId.Name + " = " + _dbTableInfo.TenantId.Name;
                    }
                    // The scalar is converted to string with null given as the default, and a null
                    // or empty string leads to the false branch.
                    var ids = DBAccess.ConvertValue<string>(cmd.ExecuteScalar(), (string)null);
                    if (!string.IsNullOrEmpty(ids))
                    {
                        // The id text is split on commas, empty parts are dropped, and each part
                        // is trimmed and parsed, so "3, 7,," becomes [3, 7]. A part that is not an
                        // integer makes Convert.ToInt32 throw.
                        var arrayOfIds = ids.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries).Select(x=>Convert.ToInt32(x.Trim())).ToArray();
                        using (var cmdFoundLinks = context.Connection.CreateCommand(context.Transaction))
                        {
                            // A second query loads the complete rows for those ids through an IN
                            // list built by DBUtility, still scoped to the tenant, so found holds
                            // full ItemLink objects rather than bare ids.
                            cmdFoundLinks.FormatCommandText("SELECT * FROM {0} WHERE {1}={2} AND {3}",
                            _dbTableInfo.TableName,
                            cmdFoundLinks.AddParameterIn(_dbTableInfo.TenantId, tenantId),
                            DBUtility.GetListConditionForIN(context.Connection, context.Transaction, arrayOfIds));
                            found = ExecuteRead(cmdFoundLinks);
                        }
                        return true;
                    }
                    else
                    {
                        found = null;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Describes the item link table. Each field holds one column: a name read from the packed
        /// string table, a DbType, a second packed string, a LenType, two sizes and a boolean.
        /// Queries take column names and parameter types from these fields.
        /// ExtractItemLinkFromReader assumes the first ten declared here are also the table's first
        /// ten columns, in this order.
        /// </summary>
        class ItemLinkTable : NorneniaDBTableInfo
        {
            public ColumnInfo Id = new ColumnInfo(PackedStringTable.ReadString(18074), DbType.Int32, PackedStringTable.ReadString(133789), LenType.Len2, 10, 0, false);
            public ColumnInfo TenantId = new ColumnInfo(PackedStringTable.ReadString(6151), DbType.Int32, PackedStringTable.ReadString(133789), LenType.Len2, 10, 0, false);
            /// <summary>
            /// The URI columns are AnsiString, a non-Unicode type, with size 900. SourceSimpleUri
            /// and TargetSimpleUri are declared the same way and hold the values GetSimpleUri
            /// derives from those URIs.
            /// </summary>
            public ColumnInfo SourceItemUri =
                new ColumnInfo(PackedStringTable.ReadString(133990), System.Data.DbType.AnsiString, PackedStringTable.ReadString(133845), LenType.Len1, 900, -1, false);

            /// <summary>
            /// The eid columns use size 50 instead of 900, and they are the only columns here whose
            /// final flag is true.
            /// </summary>
            public ColumnInfo SourceEid = new ColumnInfo(PackedStringTable.ReadString(134011), DbType.AnsiString, PackedStringTable.ReadString(133845), LenType.Len1, 50, -1, true);
            public ColumnInfo TargetItemUri =
                new ColumnInfo(PackedStringTable.ReadString(134032), DbType.AnsiString, PackedStringTable.ReadString(133845), LenType.Len1, 900, -1, false);

            public ColumnInfo TargetEid = new ColumnInfo(PackedStringTable.ReadString(134053), DbType.AnsiString, PackedStringTable.ReadString(133845), LenType.Len1, 50, -1, true);
            public ColumnInfo LinkType = new ColumnInfo(PackedStringTable.ReadString(134074), DbType.Int32, PackedStringTable.ReadString(133789), LenType.Len2, 10, 0, false);
            public ColumnInfo CreatedBy = new ColumnInfo(PackedStringTable.ReadString(134093), DbType.Int32, PackedStringTable.ReadString(133789), LenType.Len2, 10, 0, false);
            /// <summary>
            /// Created is the only DateTime column, declared with LenType.Len0 and the sizes 23 and
            /// 3.
            /// </summary>
            public ColumnInfo Created = new ColumnInfo(PackedStringTable.ReadString(134114), DbType.DateTime, PackedStringTable.ReadString(133890), LenType.Len0, 23, 3, false);
            /// <summary>
            /// Description is the only DbType.String column, a Unicode type, unlike the AnsiString
            /// URI and eid columns; its size is 400.
            /// </summary>
            public ColumnInfo Description = new ColumnInfo(PackedStringTable.ReadString(13518), DbType.String, PackedStringTable.ReadString(133796)
              , LenType.Len1, 400, -1, false);

            public ColumnInfo SourceSimpleUri =
                new ColumnInfo(PackedStringTable.ReadString(134129), System.Data.DbType.AnsiString, PackedStringTable.ReadString(133845), LenType.Len1, 900, -1, false);

            public ColumnInfo TargetSimpleUri =
                new ColumnInfo(PackedStringTable.ReadString(134164), System.Data.DbType.AnsiString, PackedStringTable.ReadString(133845), LenType.Len1, 900, -1, false);


            /// <summary>
            /// Passes the table name and a connection to the base constructor.
            /// </summary>
            public ItemLinkTable(string tableName, NorneniaDBConnection connection) : base(tableName, connection)
            {
            }

            /// <summary>
            /// The static _dbTableInfo uses this constructor, which sets only TableName and passes
            /// no connection.
            /// </summary>
            public ItemLinkTable(string tableName)
            {
                TableName = tableName;
            }
        }
    }
}
