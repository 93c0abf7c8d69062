using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using log4net;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using Nornenia.Unify.CommonItemURI;
using inPoint.Common;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf
    {
        /// <summary>Logger of the doc-template operations (CreateDocumentFromTemplate, GetTemplates).</summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(UnifyWcf).FullName + ".DocTemplates");

        /// <summary>Name under which the Unify service logs its calls.</summary>
        private const string NorneniaUnifyName = "NorneniaUnify";

        /// <summary>Description value that holds a new document's size (the archive's FILESIZE value).</summary>
        private const string MY_SIZE = "FILESIZE";

        /// <summary>Path of the Axonivy HS service below the workflow engine url ("/HSService", see CreateServiceClient).</summary>
        private const string InPointHsUrl = "HSService";

        /// <summary>The user the service runs for (the NorneniaWCF's current user).</summary>
        private NorneniaUser CurrentUser => norneniaWcf.CurrentNorneniaUser;

        /// <summary>The login name of the current user.</summary>
        private string UserName => CurrentUser?.Name;

        /// <summary>Tooltip field of a mail: the setting's caption and the mail's value of that field (null setting: null).</summary>
        private ToolTipField MyGetToolTipField(MailBoxDocument mail, MailFieldViewSettings setting)
        {
            return setting == null ? null : CreateToolTipField(setting, mail?[setting.Field]);
        }

        /// <summary>Tooltip field of a document: the setting's caption and the document's value of that field.</summary>
        private ToolTipField MyGetToolTipField(HierarchyDocument document, DocumentFieldViewSettings setting)
        {
            return setting == null ? null : CreateToolTipField(setting, document?[setting.Field]);
        }

        /// <summary>Tooltip field of a folder element: the setting's caption and the element's value of that field.</summary>
        private ToolTipField MyGetToolTipField(HierarchyElement element, ElementFieldViewSettings setting)
        {
            return setting == null ? null : CreateToolTipField(setting, element?[setting.Field]);
        }

        private static ToolTipField CreateToolTipField(FieldViewSettings setting, object value)
        {
            string text;
            if (value == null)
                text = null;
            else if (value is DateTime)
                text = ((DateTime)value).ToString("s", System.Globalization.CultureInfo.InvariantCulture);
            else if (value is IFormattable)
                text = ((IFormattable)value).ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            else
                text = value.ToString();
            return new ToolTipField
            {
                Id = setting.Id,
                Name = setting.FieldName,
                Caption = string.IsNullOrEmpty(setting.Caption) ? setting.FieldLabel : setting.Caption,
                FieldType = setting.FieldType,
                Value = text
            };
        }
    
        /// <summary>
        /// The user kinds of GetSettingsPair and UserGetById_Internal: the source of a UnifyUser, and Any (-1) as the
        /// user/group selector of a settings look-up.
        /// </summary>
        internal static class UserType
        {
            public const UnifyUserType Internal = UnifyUserType.Internal;
            public const UnifyUserType LDAP = UnifyUserType.LDAP;
            public const UnifyUserType CloudAD = UnifyUserType.CloudAD;
            public const int Any = -1;
        }

        /// <summary>How the default folder of the WCF search is searched (setting WCF_SearchInSubFolders): the folder only, or with its subfolders.</summary>
        internal enum SearchType
        {
            FolderIsEqual,
            FolderIsIncluded
        }

        /// <summary>Values of the named settings for the current user at tenant and user level (no item context).</summary>
        public Dictionary<string, string> Setting_GetValues(string[] names)
        {
            return Setting_GetValues(names, 0, 0, 0, null);
        }

        /// <summary>
        /// Values of the named settings for the user given by <paramref name="userName"/> (or <paramref name="userId"/>;
        /// the current user when neither is given), at the user's tenant and user level. <paramref name="userGroup"/> and
        /// <paramref name="groupMask"/> select users and groups; UserType.Any (-1) and 0 select all, other values are
        /// not told apart by the settings table.
        /// </summary>
        public Dictionary<string, string> Setting_GetValues(string[] names, int userGroup, int groupMask, int userId, string userName, bool currentTenantOnly = true)
        {
            try
            {
                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;
                int tenantId = currentUser.TenantId;
                int settingsUserId = currentUser.Id.Value;
                if (!string.IsNullOrEmpty(userName) && !string.Equals(userName, currentUser.Name, StringComparison.OrdinalIgnoreCase))
                {
                    UserDetails details = workplace.server.usermodule.Manager.FindUserDetailsByNameTenantId(userName, tenantId);
                    if (details == null)
                        throw new inPointException(inPointStatus.UserNotExist, $"User '{userName}' not found in tenant {tenantId}.");
                    settingsUserId = details.Id;
                }
                else if (userId > 0)
                {
                    settingsUserId = userId;
                }
                var dataAccess = new HierarchyModule.Settings.SettingsDataAccess();
                return dataAccess.GetValues(names, tenantId, 0, 0, 0, settingsUserId, null);
            }
            catch (Exception e)
            {
                throw BuildFaultException(e, $"Unable to get values of settings {string.Join(",", names ?? new string[0])} for user '{userName}' ({userId})", nameof(Setting_GetValues));
            }
        }
    
        /// <summary>State of SetServerSettings for its log line </summary>
        private sealed class SetSettingsContext
        {
            internal UnifyUserData Settings;

            internal string DescribeSettings()
            {
                return "SetServerSettings: " + (Settings == null ? "<null>" : Settings.ToString());
            }
        }

        /// <summary>State of GetServerSettings: the settings read.</summary>
        private sealed partial class GetSettingsContext
        {
            internal UnifyUserData User;
        }
    
        /// <summary>
        /// The kind of documents below the folder: Mail for the standard mailbox hierarchy, Base for any other
        /// (and for an empty or unreadable uri).
        /// </summary>
        private ExtendedDocumentType GetExtendedDocumentTypeForFolder(string itemUri)
        {
            if (string.IsNullOrEmpty(itemUri))
                return ExtendedDocumentType.Base;
            try
            {
                int hierarchyId = new Nornenia.API.ItemURI(itemUri).HierarchyID;
                int mailboxHierarchyId = norneniaWcf.GetStandardHierarchyId(HierarchySiteType.Mailboxes);
                return hierarchyId != 0 && hierarchyId == mailboxHierarchyId ? ExtendedDocumentType.Mail : ExtendedDocumentType.Base;
            }
            catch (Exception ex)
            {
                log.Warn("GetExtendedDocumentTypeForFolder: cannot read item uri " + itemUri, ex);
                return ExtendedDocumentType.Base;
            }
        }
    
        /// <summary>
        /// The item uris of a locked document to check one by one (GetDocumentLocks): each distinct
        /// uri once, in order, without nulls.
        /// </summary>
        private static IEnumerable<Nornenia.API.ItemURI> EnumerateUris(IEnumerable<Nornenia.API.ItemURI> uris)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var uri in uris ?? Enumerable.Empty<Nornenia.API.ItemURI>())
            {
                if (uri != null && seen.Add(uri.ShortUrl))
                    yield return uri;
            }
        }
    
        // The feed (IUnifyFeed.GetFeed): its item sequences run lazily through the feed iterator classes,
        // created as the compiler creates an iterator (state -2, parameters in the public fields).

        /// <summary>Feed items of the shares of the current user since <paramref name="fromDate"/>.</summary>
        private IEnumerable<SyndicationItem> getShares(Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> templates, DateTime fromDate)
        {
            return new ShareInfoFeedIterator(-2) { Owner = this, FeedTemplates = templates, RequestedCutoff = fromDate };
        }

        /// <summary>Feed items of the folders and documents below a subscribed item modified since <paramref name="fromDate"/> (fulltext search).</summary>
        private IEnumerable<SyndicationItem> GetIntraFindItems(Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> templates, string elementUri, DateTime fromDate)
        {
            return new IntraFindItemsIterator(-2) { Owner = this, FeedTemplates = templates, ItemUri9 = elementUri, RequestedCutoff = fromDate };
        }

        /// <summary>
        /// Feed items of a subscribed item with the Elasticsearch index: the service's fulltext search (SearchManager)
        /// runs on that index, so the items are those of <see cref="GetIntraFindItems"/>.
        /// </summary>
        private IEnumerable<SyndicationItem> GetElasticItems(Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> templates, string elementUri, DateTime fromDate)
        {
            return GetIntraFindItems(templates, elementUri, fromDate);
        }

        /// <summary>The current user's reminders due since <paramref name="from"/> (feed, getReminders).</summary>
        private List<Reminder> GetFeedRemindersFromDB(DateTime from)
        {
            NorneniaUser user = norneniaWcf.CurrentNorneniaUser;
            return reminderManager.GetReminders(norneniaWcf, null, user.Id.Value, null, from, null, false) ?? new List<Reminder>();
        }
    
        /// <summary>
        /// One sort key of a purge item list as the purge data access reads it (PurgeJob_ListItems): "Property asc" or
        /// "Property desc"; the property names are those of PurgeRequestItems.
        /// </summary>
        private static string GetSortString(DocListSort sort)
        {
            if (sort == null || string.IsNullOrWhiteSpace(sort.PropertyName))
                throw new ArgumentException("A sort entry needs a property name.");
            return sort.PropertyName.Trim() + (sort.Direction == System.ComponentModel.ListSortDirection.Descending ? " desc" : " asc");
        }
    
        /// <summary>
        /// The search forms the current user may use (IUnifyWcf operation), without their form definitions: a client
        /// fetches a form's definition with GetSearchForm(id).
        /// </summary>
        public List<SearchFormInfo> ListSearchFormInfos()
        {
            return ListSearchFormInfos(true);
        }
    }
}
