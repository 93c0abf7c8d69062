/*
 * Loads a format's modification time, tree visibility and fields from two tables on first request
 * and keeps the result in a thread-safe map keyed by format id. GetFormat reloads an entry only
 * when the caller passes a later modification time. Fields flagged as document fields go to the
 * document list, and the rest to the folder list, both in the table's ID order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using Nornenia.DB;
using Nornenia.Unify.Common;

namespace inPoint.Fulltext
{
    /// <summary>
    /// Caches the formats (IP_FORMAT_OWNER) with their indexed fields (IP_FORMAT_FIELD). A cached
    /// format is read again when the caller knows of a newer modification time.
    /// </summary>
    public partial class FormatCache
    {
        private readonly ConcurrentDictionary<int, FormatInfo> cache = new ConcurrentDictionary<int, FormatInfo>();
        private readonly string dbConnectionString;
        private readonly string dbScheme;
        private readonly DatabaseType dbType;

        public FormatCache(string dbConnectionString, string dbScheme, DatabaseType dbType)
        {
            this.dbConnectionString = dbConnectionString;
            this.dbScheme = dbScheme;
            this.dbType = dbType;
        }

        public FormatInfo GetFormat(int id, DateTime modified)
        {
            // Example: cached Modified is 10:00; a caller passing 11:00 causes a reload, while
            // 09:00 or DateTime.MaxValue keeps the cached entry. Under contention,
            // ConcurrentDictionary may run Load more than once for one id, keeping one result.
            return cache.AddOrUpdate(id, key => Load(id), (key, old) => old.Modified < modified && modified != DateTime.MaxValue ? Load(id) : old);
        }

        private FormatInfo Load(int id)
        {
            var format = new FormatInfo { Id = id };
            using (DBAccess.NorneniaDBConnection conn = DBAccess.ConnectNorneniaDB(dbConnectionString, dbType))
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = $"SELECT MODIFIED, TREE_VISIBILITY FROM {dbScheme}.IP_FORMAT_OWNER WHERE ID={cmd.AddParameterIn("ID", DbType.Int32, id)}";
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // A missing format row throws, so nothing is cached for that id.
                        if (!reader.Read())
                        {
                            throw new IndexingException($"The format {id} was not found!", IndexStatus.NotSet);
                        }
                        format.Modified = DBAccess.ConvertValue(reader, 0, DateTime.MinValue);
                        int visibility = DBAccess.ConvertValue(reader, 1, 0);
                        // A visibility of 0 and a NULL both mean no tree visibility.
                        format.TreeFolderVisibility = visibility != 0 ? visibility : (int?)null;
                    }
                }
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = $"SELECT COLUMN_NAME, NAME_SHORT, FIELD_TYPE, IS_DOCUMENT FROM {dbScheme}.IP_FORMAT_FIELD WHERE FORMAT_ID={cmd.AddParameterIn("ID", DbType.Int32, id)} ORDER BY ID";
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // NULL columns fall back to empty names and the String field type.
                            var field = new FieldSetting
                            {
                                ColumnName = DBAccess.ConvertValue(reader, 0, ""),
                                NameShort = DBAccess.ConvertValue(reader, 1, ""),
                                FieldType = (TypeEnum)DBAccess.ConvertValue(reader, 2, (int)TypeEnum.String),
                            };
                            // A non-zero IS_DOCUMENT puts the field in the document list.
                            if (DBAccess.ConvertValue(reader, 3, 0) != 0)
                                format.DocumentFieldSetting.Add(field);
                            else
                                format.ElementFieldSetting.Add(field);
                        }
                    }
                }
            }
            return format;
        }
    }
}
