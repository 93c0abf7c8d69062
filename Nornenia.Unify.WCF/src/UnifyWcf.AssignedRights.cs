/*
 * Nested helpers of UnifyWcf. One is an iterator over a list of AssignedRights. It yields only
 * those entries whose folder and document right synonyms match the synonyms built from the
 * site-admin ACLs. The admin synonyms are computed once, on the first MoveNext. It keeps its
 * progress in an integer state across calls: -2 means a fresh enumerable, 0 means ready to start,
 * -3 means the list enumerator is open, 1 means suspended after a yield, and -1 means finished.
 * The other classes hold captured values and build text from StringResources entries joined with
 * ToStringEx output. FolderItemContext also checks a site's hierarchy and loads item statuses
 * through the owning service.
 */
using inPoint.Common;
using inPoint.Web.Secure;
using Nornenia.Archive;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Notification;
using Nornenia.Security;
using Nornenia.Unify.CommonItemURI;
using Scriban;
using Scriban.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Text;
using wpcommon;
using Nornenia.Unify.Common;
using Messages;
using API = Nornenia.API;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        private sealed partial class AssignedRightsEnumerator : IEnumerable<AssignedRights>, IEnumerable, IEnumerator<AssignedRights>, IDisposable, IEnumerator
        {
            bool IEnumerator.MoveNext()
            {
                // Stays false only when an exception leaves the try block, so the finally block
                // knows to run Dispose and release the list enumerator.
                bool finished = false;
                try
                {
                    // The first call does the one-time setup. It builds the site-admin folder and
                    // document synonyms that every candidate is compared against.
                    if (state == 0)
                    {
                        // Setting -1 before the setup work means that if SiteAdminRights or the
                        // synonym mapping throws, the enumerator is already in the finished state.
                        state = -1;
                        ObjectACL[] siteAdminAcls = owner.dataAccess.SiteAdminRights().ToArray();
                        folderPaths = siteAdminAcls.OfType<FolderAcl>()
                            .Select<FolderAcl, string>(DelegateCache.Instance.GetFolderRightSynonym)
                            .ToArray();
                        documentPaths = siteAdminAcls.OfType<DocumentAcl>()
                            .Select<DocumentAcl, string>(DelegateCache.Instance.GetDocumentRightSynonym)
                            .ToArray();
                        // rightsSource is the list assigned in GetEnumerator. Its struct
                        // enumerator is held in a field so the loop can resume where it stopped.
                        rightsEnumerator = rightsSource.GetEnumerator();
                        // -3 marks that the list enumerator is open and must be released when
                        // iteration ends.
                        state = -3;
                    }
                    else if (state == 1)
                    {
                        // Resuming after a yielded item: control falls into the while loop, which
                        // continues from the next list entry.
                        state = -3;
                    }
                    else
                    {
                        // Any other state, such as -1 after exhaustion or -2 before GetEnumerator,
                        // ends enumeration at once.
                        finished = true;
                        return false;
                    }

                    while (rightsEnumerator.MoveNext())
                    {
                        AssignedRights rights = rightsEnumerator.Current;

                        // Root-folder rights are dropped before mapping to ACLs, so they take no
                        // part in the comparison with the admin folder paths.
                        List<string> folderSynonyms = rights.FolderRights
                            .Where<FolderRights>(DelegateCache.Instance.IsNotRootFolderRight)
                            .Select<FolderRights, FolderAcl>(DelegateCache.Instance.ToFolderAcl)
                            .Select<FolderAcl, string>(DelegateCache.Instance.GetFolderRightSynonymAlt)
                            .ToList();
                        List<string> documentSynonyms = rights.DocumentRights
                            .Select<DocumentRights, DocumentAcl>(DelegateCache.Instance.ToDocumentAcl)
                            .Select<DocumentAcl, string>(DelegateCache.Instance.GetDocumentRightSynonymAlt)
                            .ToList();

                        // The cheap length check runs first. For example, admin folders {A,B}
                        // against rights folders {A,B,C} are rejected here without any Contains
                        // calls.
                        if (folderPaths.Length != folderSynonyms.Count || documentPaths.Length != documentSynonyms.Count)
                        {
                            continue;
                        }

                        // Together with the count check, this requires every admin path to appear
                        // among the rights' synonyms. With {A,B} against {A,B} the entry passes.
                        // With {A,B} against {A,A} the counts match, but B is missing, so the
                        // entry is skipped.
                        if (!folderPaths.All(folderSynonyms.Contains) || !documentPaths.All(documentSynonyms.Contains))
                        {
                            continue;
                        }

                        // The match is stored for Current. State 1 makes the next MoveNext resume
                        // the loop instead of redoing setup.
                        currentRights = rights;
                        state = 1;
                        finished = true;
                        return true;
                    }

                    // The list is exhausted: release the enumerator and clear the field, so a
                    // later call takes the state -1 path and returns false.
                    ReleaseEnumerator();
                    rightsEnumerator = default(List<AssignedRights>.Enumerator);
                    finished = true;
                    return false;
                }
                finally
                {
                    // Only an exception reaches this point with finished still false.
                    if (!finished)
                    {
                        ((IDisposable)this).Dispose();
                    }
                }
            }

            /// <summary>
            /// The state is set to -1 before disposing, so any later MoveNext returns false.
            /// </summary>
            private void ReleaseEnumerator()
            {
                state = -1;
                rightsEnumerator.Dispose();
            }

            /// <summary>
            /// Returns the last matched entry. Before the first successful MoveNext it holds the
            /// field's default value.
            /// </summary>
            AssignedRights IEnumerator<AssignedRights>.Current
            {
                get { return currentRights; }
            }

            /// <summary>
            /// Rewinding is not supported; a new pass needs a fresh call to GetEnumerator.
            /// </summary>
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                get { return currentRights; }
            }

            IEnumerator<AssignedRights> IEnumerable<AssignedRights>.GetEnumerator()
            {
                AssignedRightsEnumerator enumerator;
                // The instance can serve as its own enumerator only once, while still in state -2,
                // and only on the thread that created it. Any other call gets a separate instance
                // so that concurrent or repeated enumerations do not share state.
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    // The new instance starts in state 0 and shares owner, so it reads the same
                    // data access for the site-admin rights.
                    enumerator = new AssignedRightsEnumerator(0);
                    enumerator.owner = owner;
                }
                // Both branches take the list from RightsList at this moment. Each enumeration
                // therefore walks the list as RightsList exposes it when enumeration begins.
                enumerator.rightsSource = RightsList;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<AssignedRights>)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Carries a label and item rights. Each describe method wraps one value, rendered with
        /// ToStringEx, between two resource strings.
        /// </summary>
        private sealed class GetRightsContext
        {
            public string Label;
            public List<ItemRight> ItemRights;

            internal string DescribeLabel()
            {
                return StringResources.GetString(34640) + Label.ToStringEx() + StringResources.GetString(31693);
            }

            internal string DescribeItemRights()
            {
                return StringResources.GetString(100281) + ItemRights.ToStringEx() + StringResources.GetString(31693);
            }
        }

        private sealed class ItemRightsReport
        {
            public string Label;
            public List<ItemRight> ItemRights;
            public bool Enabled;

            /// <summary>
            /// Joins all three fields with resource-string separators in a fixed order: label, item
            /// rights, then the Enabled flag.
            /// </summary>
            internal string DescribeAll()
            {
                return StringResources.GetString(34640) + Label.ToStringEx()
                    + StringResources.GetString(100298) + ItemRights.ToStringEx()
                    + StringResources.GetString(100321) + Enabled.ToStringEx()
                    + StringResources.GetString(31693);
            }
        }

        /// <summary>
        /// Holds the resource query inputs, the two flags and the resulting resource list, for
        /// building descriptive text.
        /// </summary>
        private sealed class ResourceQueryContext
        {
            public MyUserResourceItem[] ResourceItems;
            public MyUserResourceType[] ResourceTypes;
            public bool FirstFlag;
            public bool SecondFlag;
            public List<MyUserResource> Resources;

            internal string FormatResourceItems()
            {
                // The format resource receives alternating label and value arguments. The two
                // flags are passed unformatted, so their default string form is used.
                return string.Format(StringResources.GetString(100372), new object[]
                {
                    StringResources.GetString(100457), ResourceItems.ToStringEx(),
                    StringResources.GetString(100484), ResourceTypes.ToStringEx(),
                    StringResources.GetString(100511), FirstFlag,
                    StringResources.GetString(100538), SecondFlag
                });
            }

            internal string DescribeResources()
            {
                return StringResources.GetString(100577) + Resources.ToStringEx() + StringResources.GetString(31693);
            }
        }

        private sealed class ResourceRequest
        {
            public string Name15;
            public string Owner;
            public string Location;
            public MyUserResourceItem ResourceItem;
            public MyUserResourceType ResourceType;
            public bool FirstFlag;
            public bool SecondFlag;

            /// <summary>
            /// The first argument is a lone resource string with no paired value. The remaining
            /// arguments alternate label and value, with strings rendered through ToStringEx and
            /// the enums and flags passed as they are.
            /// </summary>
            internal string FormatDetails()
            {
                return string.Format(StringResources.GetString(100600), new object[]
                {
                    StringResources.GetString(100772),
                    StringResources.GetString(100807), Name15.ToStringEx(),
                    StringResources.GetString(100814), Owner.ToStringEx(),
                    StringResources.GetString(76911), Location.ToStringEx(),
                    StringResources.GetString(100821), ResourceItem,
                    StringResources.GetString(82547), ResourceType,
                    StringResources.GetString(100511), FirstFlag,
                    StringResources.GetString(100538), SecondFlag
                });
            }
        }

        private sealed class ExceptionDetail
        {
            public Exception Error;

            /// <summary>
            /// Combines the exception's message and stack trace. Error must be set before the call,
            /// because Error.Message is read directly.
            /// </summary>
            internal string DescribeError()
            {
                return StringResources.GetString(100830) + Error.Message.ToStringEx()
                    + StringResources.GetString(100996) + Error.StackTrace.ToStringEx();
            }
        }

        /// <summary>
        /// Owner gives FolderItemContext access to the service instance, for its status lookup and
        /// the current user.
        /// </summary>
        private sealed class DocListPageReport
        {
            public DocListPageRequest PageRequest;
            public List<Dictionary<string, object>> Rows;
            public UnifyWcf Owner;
            public List<Dictionary<string, object>> Results;

            internal string FormatPageRequest()
            {
                return string.Format(StringResources.GetString(100999), PageRequest.ToStringEx());
            }

            internal string DescribeRows()
            {
                return StringResources.GetString(90007) + Rows.ToStringEx() + StringResources.GetString(31693);
            }

            internal string DescribeResults()
            {
                return StringResources.GetString(101026) + Results.ToStringEx();
            }
        }

        private sealed class FolderItemContext
        {
            public API.ItemUriUtil UriUtil;
            public DocListPageReport Context;

            /// <summary>
            /// Only Hierarchy and HierarchyLink sites can match. For them, the site's HierarchyId
            /// is compared with the hierarchy parsed from the URI named by a resource string, and
            /// every other site type returns false.
            /// </summary>
            internal bool MatchesHierarchy(SiteItem site)
            {
                if (site.SiteType == HierarchySiteType.Hierarchy || site.SiteType == HierarchySiteType.HierarchyLink)
                {
                    return site.HierarchyId == UriUtil.OriginalItemURI(StringResources.GetString(58257)).HierarchyID;
                }
                return false;
            }

            internal Dictionary<string, ItemStatuses> LoadItemStatuses()
            {
                // The connection is disposed when the using block ends, after the status
                // dictionary has been returned from the call.
                using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                {
                    // Looks up statuses for the same resource-named URI used by MatchesHierarchy,
                    // scoped to the current user's id.
                    return Context.Owner.GetItemStatusesByUrl(
                        connection,
                        null,
                        UriUtil.OriginalItemURI(StringResources.GetString(58257)),
                        Context.Owner.norneniaWcf.CurrentNorneniaUser.Id.Value);
                }
            }
        }

        /// <summary>
        /// AddPair and SetPair both write through the indexer, so a repeated key overwrites the
        /// earlier value instead of throwing.
        /// </summary>
        private sealed class ItemRowContext
        {
            public Dictionary<string, object> Values;

            internal void AddPair(KeyValuePair<string, object> pair)
            {
                Values[pair.Key] = pair.Value;
            }

            internal void SetPair(KeyValuePair<string, object> pair)
            {
                Values[pair.Key] = pair.Value;
            }
        }

        private sealed class DocListFilterReport
        {
            public object Source;
            public List<DocListFilter> Filters;
            public int PageIndex;

            /// <summary>
            /// Lists the source and the filters between resource-string separators. PageIndex is
            /// formatted separately by FormatPageIndex.
            /// </summary>
            internal string DescribeFilters()
            {
                return StringResources.GetString(101041) + Source.ToStringEx()
                    + StringResources.GetString(34692) + Filters.ToStringEx()
                    + StringResources.GetString(31693);
            }

            internal string FormatPageIndex()
            {
                return string.Format(StringResources.GetString(101052), PageIndex);
            }
        }

        private sealed class DocListSchemaReport
        {
            public object Source;
            public int PageNumber;
            public List<string> Columns;
            public DocListSchema Schema;

            /// <summary>
            /// Joins the source, the page number and the requested columns. The resulting schema is
            /// described by DescribeSchema.
            /// </summary>
            internal string DescribeSource()
            {
                return StringResources.GetString(101041) + Source.ToStringEx()
                    + StringResources.GetString(101071) + PageNumber.ToStringEx()
                    + StringResources.GetString(101110) + Columns.ToStringEx()
                    + StringResources.GetString(31693);
            }

            internal string DescribeSchema()
            {
                return StringResources.GetString(101157) + Schema.ToStringEx() + StringResources.GetString(31693);
            }
        }

        private sealed class DocListRequestReport
        {
            public DocListPageRequest PageRequest;
            public object Extra;

            internal string FormatRequestAndExtra()
            {
                // Both values go through ToStringEx before being placed into the format resource's
                // two slots.
                return string.Format(StringResources.GetString(101174), PageRequest.ToStringEx(), Extra.ToStringEx());
            }
        }

        private sealed class JumpToPositionRequest
        {
            public DocListPageRequest PageRequest;
            public NameValue NameValue;

            internal string FormatNameValue()
            {
                // Formats the page request together with the name-value pair that locates the
                // target position.
                return string.Format(StringResources.GetString(101235), PageRequest.ToStringEx(), NameValue.ToStringEx());
            }
        }

        private sealed class DocListResultReport
        {
            public DocListPageRequest PageRequest;
            public List<Dictionary<string, object>> Rows;

            internal string FormatPageRequest()
            {
                return string.Format(StringResources.GetString(100999), PageRequest.ToStringEx());
            }

            internal string DescribeRows()
            {
                // Unlike DocListPageReport.DescribeRows, this inserts the rows through a format
                // resource rather than by concatenation.
                return string.Format(StringResources.GetString(88955), Rows.ToStringEx());
            }
        }

        private sealed partial class SchemaLookupContext
        {
            /// <summary>
            /// Holds a URI helper alongside a schema map, for use by code that shares this context.
            /// </summary>
            public API.ItemUriUtil UriUtil;
            public SchemaMap SchemaMap;
        }
    }
}
