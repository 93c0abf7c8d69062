using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    // Constants and log names of UnifyWcf's operations. Values are worked out from the callers.
    public partial class UnifyWcf
    {
        /// <summary>Log texts of the workflow operations (log.MyInfo(ServerConfig.LogInfo, "")).</summary>
        private static class ServerConfig
        {
            internal const string LogInfo = "UnifyWcf workflow call";
        }

        /// <summary>Names the calling operation for log lines, URI checks and faults (MyLogger.All()).</summary>
        private static class MyLogger
        {
            internal static string All([CallerMemberName] string memberName = null)
            {
                return nameof(UnifyWcf) + "." + memberName;
            }
        }

        /// <summary>Begin/end markers of an operation's log lines.</summary>
        private static class LogMessageCategory
        {
            internal const string BEGIN = "BEGIN";
            internal const string END = "END";
        }

        /// <summary>WCF labels of special sites (SearchGetSchema: a site labelled as mail archive switches the search schema to -1).</summary>
        private static class WcfUtil
        {
            internal const string WCFMAILARCHIVE = "WCFMAILARCHIVE";
        }

        /// <summary>
        /// URI of the pseudo item that carries the document-list schema of the distinct-values metadata of a hierarchy
        /// ({0}: 0 = documents, -1 = mail archive). DocListGetCount counts nothing for it; SearchGetSchema
        /// asks DocListGetSchema for it.
        /// </summary>
        private static class HierarchyJob
        {
            internal const string DistinctValuesMetadataUri = "nornenia-item://hierarchy={0}";
        }

        private const string DOC_LIST_SCHEMA_NAME = HierarchyJob.DistinctValuesMetadataUri;

        /// <summary>Root of WebDAV paths: the client's paths are relative to it (WebDavResolveFullPathToUri).</summary>
        private const string PathStringToFolderRootUri = "/";

        /// <summary>The shares site and the share record's deleted flag (GetSharedTreeItemsWithLinks).</summary>
        private static class SharedHierarchyElementItem
        {
            internal const int SharedHierarchyElementId = (int)HierarchySiteType.Shares;
            internal const ElementField IsDeletedPropertyNameId = ElementField.Deleted;
        }

        /// <summary>Marker type: sites whose SpsColName is its name hold the special folders.</summary>
        private sealed class SpecialFolder
        {
        }

        /// <summary>Kind of resource a link is made for (GetTreeItemsDownToItem passes Unknown as LinkUtil.CreateIfNeeded's link id: no link id).</summary>
        private enum ResourceType : ushort
        {
            Unknown = 0
        }

        /// <summary>The document-list schema of an item with all its properties.</summary>
        private DocListSchema DocListGetSchema(object uri)
        {
            return DocListGetSchema(uri, null);
        }
    }
}
