/*
 * Builds HTML feed entries for shares and reminders, and runs the admin operations on a tenant's
 * purge requests (get, create, add items, list, change status, delete). The feed side fills
 * localized templates with placeholder values and picks a template by item kind (document or
 * folder) and by whether the date has passed; its links are built from the current HTTP request,
 * so it needs a live HttpContext. Each purge operation first resolves the calling admin through
 * GetCurrentAdminUser before touching the database. It then loads that user's tenant config,
 * builds a PurgeJobDB for the tenant's id and schema, and opens a tenant connection. Writes run in
 * a transaction that is committed only after the request is found and validated. Every failure is
 * rethrown through BuildFaultException.
 */
using inPoint.Common.Purge;
using inPoint.Jobs.Purge;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Syndication;
using System.Web;
using PurgeRequest = inPoint.Common.Purge.PurgeRequest;
using UserModule = workplace.server.usermodule.UserModule;


namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Returns the HTML body for one share and hands back the matching title through the out
        /// parameter. A share counts as expired once SharedUntil is earlier than the local
        /// DateTime.Now. Both strings come from the same Replacements map, so title and body always
        /// agree on the values they show. A template key missing from FeedTemplates makes the
        /// dictionary lookup throw.
        /// </summary>
        protected string getShareContent(Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> FeedTemplates, HierarchyItemShareInfo share, out string title)
        {
            bool hasExpired = share.SharedUntil < DateTime.Now;

            string bc = GetBreadcrumb(share.ItemUri);

            // The item name is the last '/' segment of the breadcrumb, for example
            // "Root/Cases/Report.pdf" gives "Report.pdf". A breadcrumb with no '/' is used whole,
            // and one ending in '/' gives an empty name.
            string itemName = bc.Split('/').Last();
            // Fetches the share's creator through the service call keyed by "GetUser" plus the
            // creator id; the result feeds the author mailto link below.
            UserInfo shareCreator = CallNorneniaWcf<UserInfo>("GetUser" + share.CreatorId.ToString(), (INorneniaWCF pw) => pw.UserGetById(share.CreatorId));
            Dictionary<string, string> Replacements = new Dictionary<string, string>();

            Replacements.Add("name", itemName);
            Replacements.Add("Title", bc);
            // For an expired share the breadcrumb text replaces the browse link, so the rendered
            // name can no longer be used to open the item.
            Replacements.Add("NameHref", (hasExpired) ? bc : UriLinkBuilder.BrowseItemUri(share.ItemUri, bc));
            Replacements.Add("dateexpired", share.SharedUntil.ToLongDateString());
            Replacements.Add("timeexpired", share.SharedUntil.ToLongTimeString());
            Replacements.Add("author", BuildUserLink(shareCreator, bc));
            // The kind is decided by a substring test on the item URI; any URI without the
            // document marker falls through to the folder templates.
            if (share.ItemUri.Contains("nornenia://document/"))
            {
                // An expired document gets a link that does nothing instead of a download URL.
                Replacements.Add("downloadUrl", hasExpired ? "javascript:void(0)" : BuildItemLink(share.ItemUri));
                if (hasExpired)
                {
                    title = ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.EXPIRED_SHARE_DOCUMENT_TITLE], Replacements);
                    return ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.EXPIRED_SHARE_DOCUMENT_CONTENT], Replacements);
                }
                else
                {
                    title = ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.ACTIVE_SHARE_DOCUMENT_TITLE], Replacements);
                    // A SharedUntil in year 9999 selects the unlimited template, so no expiry date
                    // is shown for such shares.
                    if (share.SharedUntil.Year != 9999) return ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.ACTIVE_SHARE_DOCUMENT_CONTENT], Replacements);
                    else return ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.ACTIVE_SHARE_DOCUMENT_UNLIMITED_CONTENT], Replacements);
                }

            }
            else
            {
                if (hasExpired)
                {
                    title = ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.EXPIRED_SHARE_FOLDER_TITLE], Replacements);
                    return ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.EXPIRED_SHARE_FOLDER_CONTENT], Replacements);
                }
                else
                {
                    title = ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.ACTIVE_SHARE_FOLDER_TITLE], Replacements);
                    // The folder branch repeats the document branch's year-9999 test, but it adds
                    // no downloadUrl placeholder.
                    if (share.SharedUntil.Year != 9999) return ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.ACTIVE_SHARE_FOLDER_CONTENT], Replacements);
                    else return ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.ACTIVE_SHARE_FOLDER_UNLIMITED_CONTENT], Replacements);
                }
            }
        }

        /// <summary>
        /// Lazy iterator: the reminder query runs only when the feed is enumerated, and each item
        /// is built on demand. The caller must enumerate while the HTTP request is still current,
        /// because the content builder reads HttpContext.Current for its links.
        /// </summary>
        protected IEnumerable<SyndicationItem> getReminders(Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> FeedTemplates, DateTime from)
        {
            foreach (var reminder in GetFeedRemindersFromDB(from))
            {
                string title;
                var content = new TextSyndicationContent(getReminderContent(FeedTemplates, reminder, out title), TextSyndicationContentKind.Html);
                // The reminder id becomes the feed item id and ReminderDate its last-updated time.
                // new Uri throws if ItemUri is not an absolute URI, which stops the enumeration.
                SyndicationItem item = new SyndicationItem(title, content, new Uri(reminder.ItemUri), reminder.Id.ToString(), reminder.ReminderDate);
                yield return item;
            }
        }


        /// <summary>
        /// Works like getShareContent, with three differences. The kind comes from the IsDocument
        /// flag rather than the URI text. The browse and download links stay real even after
        /// ReminderDate has passed. A "Reason" placeholder is added, and there is no unlimited-date
        /// variant.
        /// </summary>
        protected string getReminderContent(Dictionary<Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates, string> FeedTemplates, Reminder reminder, out string title)
        {
            bool hasExpired = reminder.ReminderDate < DateTime.Now;

            string bc = GetBreadcrumb(reminder.ItemUri);

            string itemName = bc.Split('/').Last();
            UserInfo reminderCreator = CallNorneniaWcf<UserInfo>("GetUser" + reminder.CreatorID.ToString(), (INorneniaWCF pw) => pw.UserGetById(reminder.CreatorID));
            Dictionary<string, string> Replacements = new Dictionary<string, string>();
            Replacements.Add("name", itemName);
            Replacements.Add("Reason", reminder.Reason);
            Replacements.Add("Title", bc);
            Replacements.Add("NameHref", UriLinkBuilder.BrowseItemUri(reminder.ItemUri, bc));
            Replacements.Add("dateexpired", reminder.ReminderDate.ToLongDateString());
            Replacements.Add("timeexpired", reminder.ReminderDate.ToLongTimeString());
            Replacements.Add("author", BuildUserLink(reminderCreator, bc));
            if (reminder.IsDocument)
            {
                // Unlike shares, an expired document reminder still carries a working download
                // link.
                Replacements.Add("downloadUrl", BuildItemLink(reminder.ItemUri));
                if (hasExpired)
                {
                    title = ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.EXPIRED_REMINDER_DOCUMENT_TITLE], Replacements);
                    return ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.EXPIRED_REMINDER_DOCUMENT_CONTENT], Replacements);
                }
                else
                {
                    title = ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.ACTIVE_REMINDER_DOCUMENT_TITLE], Replacements);
                    return ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.ACTIVE_REMINDER_DOCUMENT_CONTENT], Replacements);
                }

            }
            else
            {
                if (hasExpired)
                {
                    title = ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.EXPIRED_REMINDER_FOLDER_TITLE], Replacements);
                    return ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.EXPIRED_REMINDER_FOLDER_CONTENT], Replacements);
                }
                else
                {
                    title = ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.ACTIVE_REMINDER_FOLDER_TITLE], Replacements);
                    return ReplacePlaceholders(FeedTemplates[SystemLocalization.DefaultFeedTemplates.ACTIVE_REMINDER_FOLDER_CONTENT], Replacements);
                }
            }
        }

        private string BuildItemLink(string uri)
        {
            // The root is scheme, authority and application path with exactly one trailing slash.
            // An ApplicationPath of "/app" gives a root ending in "/app/", and "/" is trimmed to
            // empty, so the root ends right after the authority.
            string root = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + "/";
            // The item URI is URL-encoded so its own ':' and '/' characters survive as a single
            // downloadDirect query value.
            return string.Format("{0}?downloadDirect={1}", root, HttpUtility.UrlEncode(uri));
        }

        private string BuildUserLink(UserInfo shareCreator, string bc)
        {
            string root = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + "/";
            // Builds a mailto link to the creator's e-mail address. The breadcrumb is path-encoded
            // as the subject. The body is the display name, a percent-encoded space and two line
            // feeds, then the application root followed by an encoded "?uid=" and the creator id.
            // The display name and root are inserted without encoding.
            return string.Format("mailto:{0}?subject={1}&body={2}%20%0A%0A{3}%3Fuid%3D{4}", new object[] { shareCreator.EMail, HttpUtility.UrlPathEncode(bc), shareCreator.DisplayName, root, shareCreator.Id });
        }

        private NorneniaUser GetCurrentAdminUser()
        {
            NorneniaUser user = norneniaWcf.CurrentNorneniaUser;
            // The check uses the caller's own tenant, so admins can only act within their tenant.
            // The method name passed is "GetCurrentAdminUser" itself, not the public operation
            // that called it.
            norneniaWcf.EnsureUserIsTenantAdminOrRoot(user, user.TenantId, MethodBase.GetCurrentMethod().Name);
            return user;
        }

        #region Jobs for Purging
        /// <summary>
        /// Returns one purge request by its string id. The excludeNumberOfItems flag is inverted
        /// before being passed on, so false asks the lookup to count the items. No transaction is
        /// used (null), since this is a read.
        /// </summary>
        public inPoint.Common.Purge.PurgeRequest PurgeJob_GetRequest(string requestId, bool excludeNumberOfItems)
        {
            try
            {
                NorneniaUser user = this.GetCurrentAdminUser();
                var tenantConfig = UserModule.instance().manager().GetTenantConfig(user.TenantId);
                var purgeJob = new PurgeJobDB(tenantConfig.Id, tenantConfig.DBScheme);

                using (NorneniaDBConnection conn = tenantConfig.GetDBConnection())
                {
                    // Raises the command timeout to 300 for this connection before the lookup,
                    // which may include counting items.
                    conn.EnsureCommandTimeout(300);
                    PurgeRequest request = purgeJob.FindPurgeRequestById(requestId, conn, null, !excludeNumberOfItems);

                    // A missing request throws here, and the catch below wraps it like any other
                    // error, so callers receive a fault rather than a null.
                    if (request == null)
                        throw new inPointException(inPointStatus.ERROR_OBJECT_NOT_FOUND, MethodBase.GetCurrentMethod().Name);

                    return request;
                }
            }
            catch (Exception ex)
            {
                throw this.BuildFaultException(ex, $"Could not retrieve purge request {requestId}", MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Validates the input, creates the request row in a transaction and returns the purge id,
        /// not the numeric row id. Empty strings are rejected the same way as null, with
        /// ArgumentNullException.
        /// </summary>
        public string PurgeJob_CreateRequest(string optionalPurgeId, string name, string description, string workOrderItemUri, string auditLocationItemUri, bool isRecurisve, int priority)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                    throw new ArgumentNullException("name");

                if (string.IsNullOrEmpty(auditLocationItemUri))
                    throw new ArgumentNullException("auditLocationItemUri");


                // The audit location is required and converted first. The work-order URI is
                // optional and stays null when not given.
                ItemURI auditLocationUri = norneniaWcf.CreateItemUri(auditLocationItemUri, true, true, MethodBase.GetCurrentMethod().Name);
                ItemURI workOrderUri = norneniaWcf.CreateItemUriIfNotNull(workOrderItemUri, true, true, MethodBase.GetCurrentMethod().Name);

                if (workOrderUri != null)
                {
                    // A work-order URI that carries an EID is rejected, so only a case may be used
                    // as a work order.
                    if (workOrderUri.HasEid)
                        throw new ArgumentNullException($"{nameof(workOrderUri)} should be a case. EID are only supported for documents");
                }

                NorneniaUser nornenia = this.GetCurrentAdminUser();
                var tenantConfig = UserModule.instance().manager().GetTenantConfig(nornenia.TenantId);
                var purgeJob = new PurgeJobDB(tenantConfig.Id, tenantConfig.DBScheme);

                // Uses the caller's purge id when given; otherwise it generates a GUID in "N"
                // format, 32 hex digits without dashes.
                string finalPurgeId = (!string.IsNullOrEmpty(optionalPurgeId)) ? optionalPurgeId : Guid.NewGuid().ToString("N");

                using (var conn = tenantConfig.GetDBConnection())
                {
                    using (var trans = conn.BeginTransaction())
                    {
                        // The work order is stored by ShortUrl (null when absent) and the audit
                        // location by ShortItemUrl. The returned int is only logged.
                        int requestId = purgeJob.CreatePurgeRequest(conn, trans, nornenia.Id.Value, finalPurgeId, name, description, workOrderUri?.ShortUrl, auditLocationUri.ShortItemUrl, isRecurisve, priority);
                        log.DebugCmn(() => $"Created Purge Log: RequestId: {requestId}", MethodBase.GetCurrentMethod().Name);
                        trans.Commit();
                    }
                }

                return finalPurgeId;
            }
            catch (NorneniaDBException ex) when (ex.IsUniqueKeyException())
            {
                string error = $"A Purge Request with PurgeId:{optionalPurgeId} already exists. Please choose a different one.";
                log.Exception(ex, error);
                throw inPointFault.CreateFaultExMessage(
                    inPointStatus.ERROR_PARAMETER_NULL,
                    error,
                    ex.Message,
                    MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                throw this.BuildFaultException(ex, "Could not create purge request", MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Appends item URIs to an existing request inside one transaction.
        /// </summary>
        public void PurgeJob_AddItemsToRequest(string requestId, List<string> uris)
        {
            try
            {
                if (string.IsNullOrEmpty(requestId))
                    throw new ArgumentNullException(nameof(requestId));

                // A null or empty list is logged as a warning and the method returns without any
                // database work.
                if (uris == null || uris.Count == 0)
                {
                    log.WarnCmn(() => $"Provided item list is empty", MethodBase.GetCurrentMethod().Name);
                    return;
                }

                // Select is lazy, so each ItemURI is built only when InsertItems enumerates it
                // inside the transaction. A malformed URI then throws before Commit, leaving the
                // transaction uncommitted.
                var shortUris = uris.Select(u => new ItemURI(u));

                NorneniaUser user = this.GetCurrentAdminUser();

                var tenantConfig = UserModule.instance().manager().GetTenantConfig(user.TenantId);
                var purgeJob = new PurgeJobDB(tenantConfig.Id, tenantConfig.DBScheme);

                using (NorneniaDBConnection conn = tenantConfig.GetDBConnection())
                {
                    using (IDbTransaction trans = conn.BeginTransaction())
                    {
                        // Looks the request up within the same transaction. Its numeric Id, not
                        // the string requestId, is what the items are attached to.
                        inPoint.Jobs.Purge.PurgeRequest request = purgeJob.FindPurgeRequestById(conn, trans, false, requestId);

                        if (request == null)
                            throw new inPointException(inPointStatus.ERROR_OBJECT_NOT_FOUND, MethodBase.GetCurrentMethod().Name);

                        purgeJob.InsertItems(conn, trans, request.Id, shortUris);

                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw this.BuildFaultException(ex, $"Could not insert items into purge request {requestId}", MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// List all purge request.
        /// </summary>
        /// <param name="excludeNumberOfItems">Performance improvement: The number of items is not necessary to set into the list. By default false. Set true to skip counting the items of each request.</param>
        public List<PurgeRequest> PurgeJob_ListRequests(bool excludeNumberOfItems)
        {
            try
            {
                NorneniaUser user = this.GetCurrentAdminUser();
                var tenantConfig = UserModule.instance().manager().GetTenantConfig(user.TenantId);
                var purgeJob = new PurgeJobDB(tenantConfig.Id, tenantConfig.DBScheme);

                using (NorneniaDBConnection conn = tenantConfig.GetDBConnection())
                {
                    conn.EnsureCommandTimeout(300);
                    // Lists without a transaction; the inverted flag again controls whether item
                    // counts are computed, and the raised timeout gives that counting more time.
                    return purgeJob.ListAllPurgeRequests(conn, null, !excludeNumberOfItems);
                }
            }
            catch (Exception ex)
            {
                throw this.BuildFaultException(ex, "Could not list purge requests", MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Only the Status of the change object is applied. Its Name is used only in the error
        /// message, and any other fields are ignored.
        /// </summary>
        public void PurgeJob_ChangeRequest(PurgeRequest change)
        {
            try
            {
                // The null-conditional check also covers a null change object, which is reported
                // as a missing parameter.
                if (string.IsNullOrEmpty(change?.RequestId))
                    throw new inPointException(inPointStatus.ERROR_PARAMETER_NULL, MethodBase.GetCurrentMethod().Name);

                NorneniaUser user = this.GetCurrentAdminUser();
                var tenantConfig = UserModule.instance().manager().GetTenantConfig(user.TenantId);
                var purgeJob = new PurgeJobDB(tenantConfig.Id, tenantConfig.DBScheme);

                using (NorneniaDBConnection conn = tenantConfig.GetDBConnection())
                {
                    using (IDbTransaction trans = conn.BeginTransaction())
                    {
                        inPoint.Jobs.Purge.PurgeRequest request = purgeJob.FindPurgeRequestById(conn, trans, false, change.RequestId);

                        if (request == null)
                            throw new inPointException(inPointStatus.ERROR_OBJECT_NOT_FOUND, $"RequestId:'{change.RequestId}' not found");

                        // CanSwitch on the stored status decides whether moving to the requested
                        // status is allowed. A refused transition throws before any update, so
                        // nothing is written.
                        if (!request.Status.CanSwitch(change.Status))
                            throw new inPointException(inPointStatus.ERROR_STATUS_INVALID, $"PurgeRequest '{change.Name}'(RequestId='{change.RequestId}') has an invalid status transition from '{request.Status}' to '{change.Status}'");

                        purgeJob.UpdateStatus(conn, trans, request.Id, change.Status);

                        trans.Commit();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // The message uses change?.RequestId so a null change still produces a fault
                // instead of a NullReferenceException inside the catch.
                throw this.BuildFaultException(ex, $"Could not update purge request with RequestId:'{change?.RequestId}'", MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Deletes a request, but only while its stored status is one of the four early states
        /// listed below.
        /// </summary>
        public void PurgeJob_Delete(string requestId)
        {
            try
            {
                if (string.IsNullOrEmpty(requestId))
                    throw new inPointException(inPointStatus.ERROR_PARAMETER_NULL, MethodBase.GetCurrentMethod().Name);

                NorneniaUser user = this.GetCurrentAdminUser();
                var tenantConfig = UserModule.instance().manager().GetTenantConfig(user.TenantId);
                var purgeJob = new PurgeJobDB(tenantConfig.Id, tenantConfig.DBScheme);

                using (NorneniaDBConnection conn = tenantConfig.GetDBConnection())
                {
                    using (IDbTransaction trans = conn.BeginTransaction())
                    {
                        inPoint.Jobs.Purge.PurgeRequest request = purgeJob.FindPurgeRequestById(conn, trans, false, requestId);

                        if (request == null)
                            throw new inPointException(inPointStatus.ERROR_OBJECT_NOT_FOUND, $"RequestId:'{requestId}' not found");

                        // in these states we can delete the request.
                        switch (request.Status)
                        {
                            // Created, ListItem, Validating and Validated fall through to the
                            // delete. Any other status, including ones added to PurgeStatus later,
                            // hits the default case and throws before DeleteRequest runs.
                            case PurgeStatus.StatusCreated: break;
                            case PurgeStatus.StatusListItem: break;
                            case PurgeStatus.StatusValidating: break;
                            case PurgeStatus.StatusValidated: break;
                            default:
                                throw new inPointException(inPointStatus.ERROR_STATUS_INVALID, $"PurgeRequest (RequestId='{requestId}') has an invalid status. Request could *NOT* be deleted from status '{request.Status}'");
                        };

                        // Deletes by the numeric Id found in the same transaction, so the status
                        // check and the delete see the same row.
                        purgeJob.DeleteRequest(conn, trans, request.Id);

                        trans.Commit();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                throw this.BuildFaultException(ex, $"Could not delete purge request RequestId:'{requestId}'", MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion
    }
}
