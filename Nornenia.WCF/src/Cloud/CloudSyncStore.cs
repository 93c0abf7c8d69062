using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Unify.Common;
using static Nornenia.DB.DBAccess;

namespace Nornenia.WCF.Cloud
{
    /// <summary>
    /// Storage of the cloud sync values of documents: table NORNENIA_CLOUDSYNC of the system
    /// schema (schema/330_wcf_cloudsync.sql), one row per document and value.
    /// </summary>
    public partial class DataAccess
    {
        private readonly string _schema;

        public DataAccess(string schema)
        {
            _schema = string.IsNullOrEmpty(schema) ? "" : schema + ".";
        }

        protected string Table => _schema + "NORNENIA_CLOUDSYNC";

        /// <summary>
        /// Stores the sync values of the document unless it has some already; returns the number of
        /// rows written (0: the document was known).
        /// </summary>
        public int AddCloudInfoIfDoesNotExist(NorneniaDBConnection conn, IDbTransaction tran, EID eid, CloudSyncO365 cloud)
        {
            if (eid == null) throw new ArgumentNullException(nameof(eid));
            if (cloud == null) return 0;
            if (ReadValues(conn, tran, eid).Count > 0)
            {
                return 0;
            }
            int written = 0;
            foreach (var pair in cloud.Attributes)
            {
                using (NorneniaDBCommand cmd = conn.CreateCommand(tran))
                {
                    string pEid = cmd.AddParameterIn("eid", DbType.AnsiString, eid.TextEid);
                    string pName = cmd.AddParameterIn("name", DbType.AnsiString, pair.Key);
                    string pValue = cmd.AddParameterIn("value", DbType.String, pair.Value == null ? (object)DBNull.Value : Convert.ToString(pair.Value));
                    cmd.CommandText = $"INSERT INTO {Table} (EID, NAME, VALUE) VALUES ({pEid}, {pName}, {pValue})";
                    written += cmd.ExecuteNonQuery();
                }
            }
            return written;
        }

        /// <summary>Removes the sync values of the document; returns the number of rows removed.</summary>
        public int RemoveODataInfo(NorneniaDBConnection conn, IDbTransaction tran, EID eid)
        {
            if (eid == null) throw new ArgumentNullException(nameof(eid));
            using (NorneniaDBCommand cmd = conn.CreateCommand(tran))
            {
                string pEid = cmd.AddParameterIn("eid", DbType.AnsiString, eid.TextEid);
                cmd.CommandText = $"DELETE FROM {Table} WHERE EID = {pEid}";
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Marks the document (before it is archived) as synced or not: the InCloudSync bit of its
        /// "itemStatusesEx" value, which DocumentRetrieve reads. The ownership of the document does
        /// not change.
        /// </summary>
        public void UpdateODataLastSyncNoOwnership(IDocument document, bool inCloudSync)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            long statuses = document.GetUserValue<long>(ItemStatusesExName, 0L);
            statuses = inCloudSync ? statuses | (long)ItemStatuses.InCloudSync : statuses & ~(long)ItemStatuses.InCloudSync;
            IDescValue existing;
            if (document.UserProps.TryGetValue(ItemStatusesExName, out existing) && existing != null)
            {
                existing.Value = (int)statuses;
            }
            else
            {
                document.UserProps[ItemStatusesExName] = new DescValue(ItemStatusesExName, (int)statuses);
            }
        }

        /// <summary>Name of the description value with the extra item status bits.</summary>
        public const string ItemStatusesExName = "itemStatusesEx";

        /// <summary>The stored sync values of the document (empty: none).</summary>
        protected List<NameValue> ReadValues(NorneniaDBConnection conn, IDbTransaction tran, EID eid)
        {
            var result = new List<NameValue>();
            using (NorneniaDBCommand cmd = conn.CreateCommand(tran))
            {
                string pEid = cmd.AddParameterIn("eid", DbType.AnsiString, eid.TextEid);
                cmd.CommandText = $"SELECT NAME, VALUE FROM {Table} WHERE EID = {pEid}";
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(new NameValue(reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1)));
                    }
                }
            }
            return result;
        }
    }

    /// <summary>Reads the cloud sync values of a document (NorneniaWCF.CloudItemFind).</summary>
    public partial class DALCloud : DataAccess
    {
        public DALCloud(string schema) : base(schema)
        {
        }

        /// <summary>The sync values of the document, or null when it has none.</summary>
        public CloudSyncO365 GetCloudSyncO365(NorneniaDBConnection conn, IDbTransaction tran, EID eid)
        {
            if (eid == null) throw new ArgumentNullException(nameof(eid));
            return CloudSyncO365.TryCreate(ReadValues(conn, tran, eid));
        }
    }
}
