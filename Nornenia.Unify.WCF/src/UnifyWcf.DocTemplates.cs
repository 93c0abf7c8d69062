/*
 * Exposes document-template operations and a calendar-feed token builder as synchronous members of
 * the partial UnifyWcf class. Each template method first logs its inputs. It then reads the
 * current user's tenant, or -1 when there is no current user, or passes the user object itself.
 * Next it blocks on an async call to a lazily created service client through AsyncHelpers.RunSync,
 * then logs and returns the result. The client and its factory are cached in fields, so all
 * template calls on one instance share one client. The calendar part decides whose token is built,
 * checks root or tenant-admin rights when another user is named, and returns the token string from
 * the encrypted CalendarToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using inPoint.Common;
using inPoint.Common.DocTemplates;
using log4net;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Nornenia.API;
using Nornenia.Common;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF.DocTemplates.Service;
using Nornenia.WCF;

using workplace.server.usermodule;
using inPoint.Jobs;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region DocTemplates

        public DocTemplate DocTemplate_Get(string templateId, string documentItemUri, string pluginVersionForOldStyleTemplates)
        {
            log.MyInfo(nameof(UnifyWcf), nameof(DocTemplate_Get));
            log.Debug(() => $"templateId='{templateId}'");
            log.Debug(() => $"documentItemUri='{documentItemUri}'");
            log.Debug(() => $"pluginVersionForOldStyleTemplates='{pluginVersionForOldStyleTemplates}'");

            // With no current user the tenant id becomes -1, and that value goes to the service
            // unchanged.
            var tenantId = norneniaWcf.CurrentNorneniaUser?.TenantId ?? -1;

            log.Debug(() => $"tenantId='{tenantId}'");

            // Exactly one of templateId and documentItemUri must be non-empty. For example,
            // templateId "a" with a null uri loads by id, while both set or both empty throws.
            if (string.IsNullOrEmpty(templateId) && string.IsNullOrEmpty(documentItemUri))
                throw new ArgumentException("either templateId or documentItemUri needs to be given", nameof(templateId));

            if (!string.IsNullOrEmpty(templateId) && !string.IsNullOrEmpty(documentItemUri))
                throw new ArgumentException("only templateId or documentItemUri is allowed", nameof(templateId));

            DocTemplate response;
            if (string.IsNullOrEmpty(documentItemUri)) // load by templateId
            {
                response = AsyncHelpers.RunSync(
                    () =>
                    {
                        var service = ServiceClient;
                        return service.GetDocTemplateAsync(tenantId, templateId, null, null, pluginVersionForOldStyleTemplates);
                    });
            }
            else // load by documentItemUri
            {
                // The uri is wrapped in ItemUriUtil and passed through OriginalItemUri with this
                // method's name. The result goes to the service in the item-uri argument, with the
                // template id left null.
                var itemUriUtil = new ItemUriUtil(documentItemUri).OriginalItemUri(nameof(DocTemplate_Get));
                response = AsyncHelpers.RunSync(
                    () =>
                    {
                        var service = ServiceClient;
                        return service.GetDocTemplateAsync(tenantId, null, null, itemUriUtil, pluginVersionForOldStyleTemplates);
                    });
            }

            // The response may be null, in which case the logged id is empty.
            log.Info(() => $"DocTemplateTemplate.Id={response?.Id}");
            return response;
        }

        public DocTemplate[] DocTemplate_Find(DocTemplateFilter searchFilter, string pluginVersionForOldStyleTemplates)
        {
            log.MyInfo(nameof(UnifyWcf), nameof(DocTemplate_Find));
            log.Debug(() => $"searchFilter={searchFilter}");
            log.Debug(() => $"pluginVersionForOldStyleTemplates='{pluginVersionForOldStyleTemplates}'");

            var tenantId = norneniaWcf.CurrentNorneniaUser?.TenantId ?? -1;

            log.Debug(() => $"tenantId='{tenantId}'");

            var response = AsyncHelpers.RunSync(
                () =>
                {
                    var service = ServiceClient;
                    return service.FindDocTemplatesAsync(tenantId, searchFilter, pluginVersionForOldStyleTemplates);
                });

            // A null response is logged as zero templates but still returned as null.
            log.Info(() => $"FindDocTemplates returned {response?.Length ?? 0} DocTemplateTemplates");
            return response;
        }

        public DocTemplateInfoBase DocTemplate_Update(DocTemplate template, bool returnTemplate)
        {
            log.MyInfo(nameof(UnifyWcf), nameof(DocTemplate_Update));
            log.Debug(() => $"DocTemplate.Id={template.Id}");
            log.Debug(() => $"returnTemplate={returnTemplate}");

            var tenantId = norneniaWcf.CurrentNorneniaUser?.TenantId ?? -1;

            log.Debug(() => $"tenantId='{tenantId}'");

            // The service returns the full info object. It is held as the base type so it can be
            // replaced below.
            DocTemplateInfoBase result = AsyncHelpers.RunSync<DocTemplateInfoFull>(async () =>
            {
                var service = ServiceClient;
                return await service.UpdateDocTemplateAsync(tenantId, template);
            });

            // When returnTemplate is false, the full object is reduced through
            // DocTemplateInfo.Create, so callers receive a DocTemplateInfo rather than the full
            // template.
            if (!returnTemplate)
                result = DocTemplateInfo.Create(result);

            // The id is written only when debug logging is on; otherwise a fixed text is logged.
            if (log.IsDebugEnabled)
                log.Info(() => $"DocTemplateInfo.Id={result.Id}");
            else
                log.Info(() => $"DocTemplateInfo complex object");
            return result;
        }

        public DocTemplateChanges DocTemplate_Delete(string templateId)
        {
            log.MyInfo(nameof(UnifyWcf), nameof(DocTemplate_Delete));
            log.Debug(() => $"templateId={templateId}");

            var tenantId = norneniaWcf.CurrentNorneniaUser?.TenantId ?? -1;

            log.Debug(() => $"tenantId='{tenantId}'");

            var result = AsyncHelpers.RunSync<DocTemplateChanges>(() =>
            {
                var service = ServiceClient;
                return service.DeleteDocTemplateAsync(tenantId, templateId);
            });
            // The logged id is the requested templateId, not a value read from the returned
            // changes.
            log.Info(() => $"DocTemplateChanges.DeletedTemplateId={templateId}");
            return result;
        }
        public CreateDocumentResponse DocTemplate_CreateDocument(CreateDocumentRequest request)
        {
            log.MyInfo(nameof(UnifyWcf), nameof(DocTemplate_CreateDocument));
            log.Debug(() => $"TemplateId={request.DocTemplateId}");

            // The whole current user is handed to the service, not just a tenant id, and it may be
            // null.
            var pu = norneniaWcf.CurrentNorneniaUser;

            var result = AsyncHelpers.RunSync<CreateDocumentResponse>(async () =>
            {
                var service = ServiceClient;
                return await service.CreateDocumentsAsync(pu, request);
            });
            // The document ids are joined with ", ". When Ids is null or empty a fixed message is
            // logged instead, so Ids ["7","9"] gives "[7, 9]".
            log.Info(() => $"CreateDocumentResult [{string.Join(", ", (result?.Ids?.Any() == true ? result?.Ids : null) ?? new List<string> { "No document was created." })}]");
            return result;
        }
        public ReplacePlaceholdersResponse DocTemplate_ReplacePlaceholders(ReplacePlaceholderRequest request)
        {
            log.MyInfo(nameof(UnifyWcf), nameof(DocTemplate_ReplacePlaceholders));
            // Null-conditional access keeps this log line from throwing on a null request or
            // context.
            log.Debug(() => $"Context.ColumnSource={request?.Context?.ColumnSource}");

            var result = AsyncHelpers.RunSync<ReplacePlaceholdersResponse>(async () =>
            {
                var service = ServiceClient;
                return await service.ReplacePlaceholdersAsync(request);
            });
            log.Info(() => $"ReplacePlaceholderResponse [{result}]");
            return result;
        }

        public ReplaceDocumentNameResponse DocTemplate_ReplaceDocumentName(string documentName, ReplacePlaceholderRequest request)
        {
            log.MyInfo(nameof(UnifyWcf), nameof(DocTemplate_ReplaceDocumentName));
            log.Debug(() => $"documentName={documentName}");

            var result = AsyncHelpers.RunSync<ReplaceDocumentNameResponse>(async () =>
            {
                var service = ServiceClient;
                return await service.ReplaceDocumentNameAsync(documentName, request);
            });
            log.Info(() => $"ReplaceDocumentNameResult [{result}]");
            return result;
        }

        #endregion DocTemplates
        /// <summary>
        /// The client is created on first use and then reused for the lifetime of this UnifyWcf
        /// instance; the factory is given this instance and norneniaWcf.
        /// </summary>
        private IService ServiceClient => docService ?? (docService = ServiceFactoryProvider.Create(this, norneniaWcf));
        /// <summary>
        /// The factory is created on first use and kept in docServiceFactory, so ServiceClient
        /// reuses it.
        /// </summary>
        private ServiceFactory ServiceFactoryProvider => docServiceFactory ?? (docServiceFactory = new ServiceFactory());

        #region Calendar
        /// <summary>
        /// Temporary copy from inPoint.Core.API.Calendar.CalendarController
        /// Build a token for accessing the Outlook Feed. If no parameters have been passed we use the current logged-in user ID for the user to access the Feed.
        /// Otherwise the user for whom the Feed is created must be the logged-in user, or the logged-in user must be root, or tenant admin of the same tenant.
        /// </summary>
        [Obsolete("Temporary copy from inPoint.Core.API.Calendar.CalendarController")]
        public BuildTokenResult BuildToken(int otherUserId = 0, bool includeReminders = false, int seachFormId = 0, string searchCommonName = null, bool searchLoadItems = false, DateTime? from = null, DateTime? to = null)
        {
            // Because includeShares is fixed at false, the check below passes only when
            // includeReminders is true or seachFormId is non-zero.
            bool includeShares = false; // for the momemnt we ignore that for simplicity
            new LogWrapper(log).LogInformation(1000,
               $"BuildToken" + " from frontend, otherUserId={0} includeReminders={1} includeShares={2} seachFormId={3} searchCommonName={4} from={5} to={6}",
               otherUserId, includeReminders, includeShares, seachFormId, searchCommonName, from, to);

            // A zero id becomes the logged-in user's id. Any other id must pass the permission
            // checks in ResolveUserId, which throws otherwise.
            otherUserId = ResolveUserId(otherUserId, this.NorneniaWcfService);

            // For example, includeReminders false with seachFormId 0 throws even if a search name
            // or dates were given.
            if (!includeReminders && !includeShares && seachFormId == 0)
                throw new inPointException("Missing parameter, it is required to build the Outlook Feed!");

            var user = workplace.server.usermodule.Manager.GetNorneniaUser(userId: otherUserId);
            // Settings are read for the target user, not the caller. The culture falls back to
            // "nl" when settings or their language are null.
            var clientSettings = this.GetClientSettings(user);

            var p = new CalendarToken()
            {
                UserId = otherUserId,
                CultureName = clientSettings?.Language ?? "nl",
                RemindersInclude = includeReminders,
                SharesInclude = includeShares,
                SearchFormId = seachFormId,
                SearchResultStartCommonName = searchCommonName,
                SearchLoadItems = searchLoadItems,
                FromDate = from,
                ToDate = to
            };
            // The token carries the resolved user, options and date range. Its encrypted string
            // form is the only content of the result.
            var token = p.ToEncryptedString(null);

            return new BuildTokenResult()
            {
                Token = token
            };
        }
        /// <summary>
        /// Returns the id the token is built for: the caller's own id when zero is passed, or the
        /// requested id when the caller may act for that user.
        /// </summary>
        private static int ResolveUserId(int userId, INorneniaWCF norneniaWCF)
        {
            var loggedUser = norneniaWCF.WhoAmIEx();
            if (userId == 0)
                userId = loggedUser.Id;
            else // build the token as another user, for example to be shown in Total Control
            {
                // user needs to be root or (tenant-)admin in the same tenant
                if (!norneniaWCF.IsRoot()) // root can do everything
                {
                    // A tenant admin may target only users in their own tenant, checked by
                    // comparing the tenant ids of the two users. Non-root users who are not tenant
                    // admins are refused outright.
                    if (norneniaWCF.IsTenantAdmin())
                    {
                        var someOtherUser = workplace.server.usermodule.Manager.GetUserById(userId);
                        if (someOtherUser.TenantId != loggedUser.TenantId)
                            throw new inPointException("someOtherUser.TenantId != loggedUser.TenantId");
                    }
                    else
                        throw new inPointException("User is not allowed to build a token for another user!");
                }
            }

            // At this point userId is either the caller's id or the unchanged requested id that
            // passed the checks.
            return userId;
        }
        #endregion Calendar

    }
}
