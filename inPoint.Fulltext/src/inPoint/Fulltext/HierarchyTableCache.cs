/*
 * Reads one IP_HIERARCHY row per hierarchy id on first request and keeps the result for the
 * cache's lifetime; unlike FormatCache, it never reloads an entry. Table names are returned
 * prefixed with the schema unless they already contain a dot. The config file path is only stored,
 * for callers to read.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using Nornenia.DB;

namespace inPoint.Fulltext
{
    /// <summary>
    /// Caches the hierarchies (IP_HIERARCHY): name, kind, tenant, archive and the names of their
    /// folder, document, link and mailbox tables (qualified with the schema).
    /// </summary>
    public partial class HierarchyTableCache
    {
        private readonly ConcurrentDictionary<int, HierarchyTableInfo> cache = new ConcurrentDictionary<int, HierarchyTableInfo>();
        private readonly string dbConnectionString;
        private readonly DatabaseType dbType;

        public HierarchyTableCache(string dbConnectionString, string dbScheme, DatabaseType dbType, string configFile)
        {
            this.dbConnectionString = dbConnectionString;
            this.DbScheme = dbScheme;
            this.dbType = dbType;
            this.ConfigFile = configFile;
        }

        public string DbScheme { get; private set; }

        public string ConfigFile { get; private set; }

        public HierarchyTableInfo GetHierarchyInfo(int hierarchyId)
        {
            // GetOrAdd may run Load twice for one id under contention, keeping one result. A Load
            // that throws caches nothing, so the next call tries again.
            return cache.GetOrAdd(hierarchyId, Load);
        }

        private HierarchyTableInfo Load(int hierarchyId)
        {
            using (DBAccess.NorneniaDBConnection conn = DBAccess.ConnectNorneniaDB(dbConnectionString, dbType))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = $"SELECT NAME, HTYPE, TENANT_ID, ARCHIVE_ID, ARCHIVE_UNIT_ID, FOLDER_TABLE, DOCUMENT_TABLE, LINK_TABLE, MAILBOX_TABLE FROM {DbScheme}.IP_HIERARCHY WHERE ID={cmd.AddParameterIn("ID", DbType.Int32, hierarchyId)}";
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        // An unknown id is reported with the FolderNotFound status.
                        throw new IndexingException($"The hierarchy {hierarchyId} was not found!", IndexStatus.FolderNotFound);
                    }
                    // NULL columns take defaults: the Standard hierarchy type, tenant 1, archive
                    // 1, archive unit 1 and empty names.
                    return new HierarchyTableInfo
                    {
                        HierarchyId = hierarchyId,
                        HierarchyName = DBAccess.ConvertValue(reader, 0, ""),
                        HType = (HierarchyType)DBAccess.ConvertValue(reader, 1, (int)HierarchyType.Standard),
                        TenantId = DBAccess.ConvertValue(reader, 2, 1),
                        ArchiveId = DBAccess.ConvertValue(reader, 3, (short)1),
                        ArchiveUnitId = DBAccess.ConvertValue(reader, 4, (short)1),
                        FolderTable = Qualify(DBAccess.ConvertValue(reader, 5, "")),
                        DocumentTable = Qualify(DBAccess.ConvertValue(reader, 6, "")),
                        LinkTable = Qualify(DBAccess.ConvertValue(reader, 7, "")),
                        MailBoxTable = Qualify(DBAccess.ConvertValue(reader, 8, "")),
                    };
                }
            }
        }

        private string Qualify(string table)
        {
            // Example with schema "dbo": "FOLDERS" becomes "dbo.FOLDERS", while "other.FOLDERS"
            // and an empty name stay as they are.
            if (string.IsNullOrEmpty(table) || table.Contains("."))
                return table;
            return DbScheme + "." + table;
        }
    }
}
