using System;
using System.Collections.Generic;
using HierarchyCommon;
using HierarchyModule;
using Nornenia.API;

namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        /// <summary>
        /// The state and constructor of the folder-tree query whose SQL builders are its other
        /// members. They read the same levels and field lists as <see cref="CTE"/>, so the
        /// constructor lets a CTE collect them: Folder and Mailbox
        /// queries walk the folder levels (a mailbox's root folder level becomes MailboxLevel), Document
        /// queries the documents below the recursive folder level.
        /// </summary>
        public partial class FolderTreeQuery
        {
            public List<SQLFieldInfo> DocFields;
            public List<SQLFieldInfo> NonRecursiveFields;
            public List<SQLFieldInfo> RecursiveFields;

            public HierarchyLevel DocLevel;
            public HierarchyLevel NonRecursiveLevel;
            public HierarchyLevel RecursiveLevel;
            public HierarchyLevel MailboxLevel;

            public int MaxRetries;
            public int PacketSize;

            public List<string> OrderBy;
            public List<string> SortDirection;

            public int UriIndex;
            public int BreadCrumbIndex;
            public int AclIdsIndex;
            public int IdIndex;

            public string EidPrefix;
            public ItemURI ItemURI;
            public CTEType cteType;

            /// <summary>True for a Mailbox query and for any query in a mailbox site; then MailboxLevel is set.</summary>
            public bool IsMailbox
            {
                get { return cteType == CTEType.Mailbox || MailboxLevel != null; }
            }

            public FolderTreeQuery(Nornenia.Archive.INorneniaArchive paa, ItemURI itemUri, int packetSize, int maxRetries, CTEType cteType)
            {
                CTE cte = new CTE(paa, itemUri, packetSize, maxRetries, cteType == CTEType.Document ? CTE.CTEType.Document : CTE.CTEType.Folder);
                this.cteType = cteType;
                ItemURI = cte.ItemURI;
                PacketSize = cte.PacketSize;
                MaxRetries = cte.MaxRetries;
                DocFields = cte.DocFields;
                NonRecursiveFields = cte.NonRecursiveFields;
                RecursiveFields = cte.RecursiveFields;
                DocLevel = cte.DocLevel;
                NonRecursiveLevel = cte.NonRecursiveLevel;
                RecursiveLevel = cte.RecursiveLevel;
                OrderBy = cte.OrderBy;
                SortDirection = cte.SortDirection;
                UriIndex = cte.UriIndex;
                BreadCrumbIndex = cte.BreadCrumbIndex;
                AclIdsIndex = cte.AclIdsIndex;
                IdIndex = cte.IdIndex;
                EidPrefix = cte.EidPrefix;
                MailboxLevel = cte.MailboxLevel;
                if (cteType == CTEType.Mailbox && MailboxLevel == null)
                {
                    MailboxLevel = HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(itemUri.HierarchyID).FolderLevel;
                }
            }

            /// <summary>"alias.Column DIR" for each sort column, comma-separated (as CTE.GetOrderByClause).</summary>
            public string GetOrderByClause(string aliasWithDot)
            {
                string orderByClause = "";
                for (int index = 0; index < OrderBy.Count; index++)
                {
                    if (index > 0)
                        orderByClause += ",";
                    orderByClause += aliasWithDot + OrderBy[index] + " " + SortDirection[index];
                }
                return orderByClause;
            }
        }
    }
}
