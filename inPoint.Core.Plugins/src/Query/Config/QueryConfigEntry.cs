/*
 * Holds one configured query as an immutable record: its id, how its result is read, status flags,
 * target archive, SQL text, typed parameters and a hash, plus a compact text form.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;

namespace inPoint.Core.Plugins.Query.Config
{
    public class QueryConfigEntry
    {
        /// <summary>
        /// States are bit flags and may combine, e.g. Invalid|Disabled is 6; because Ok is 0,
        /// HasFlag(Ok) is true for every value.
        /// </summary>
        [Flags]
        public enum States
        {
            Ok = 0,
            Hidden = 1,
            Invalid = 2,
            Disabled = 4
        }

        public enum Types
        {
            None = 1,
            Scalar = 2,
            ResultSet = 3
        }

        public string QueryId { get; }
        public Types QueryType { get; }
        public States QueryStatus { get; }
        public string ArchiveName { get; }
        public string QueryText { get; }

        public ReadOnlyDictionary<string, DbType> QueryParams { get; }
        /// <summary>
        /// QueryPlugin.Initialize compares this value to tell whether an entry whose id is
        /// unchanged has changed on reload.
        /// </summary>
        public string Hash { get; }

        internal QueryConfigEntry(string queryId, Types queryType, States queryStatus, string archiveName, string queryText, ReadOnlyDictionary<string, DbType> queryParams, string hash)
        {
            QueryId = queryId;
            QueryType = queryType;
            QueryStatus = queryStatus;
            ArchiveName = archiveName;
            QueryText = queryText;
            QueryParams = queryParams;
            Hash = hash;
        }

        public override string ToString()
        {
            return $"Query({QueryId}: {QueryStatus} of type {QueryType})";
        }
    }
}
