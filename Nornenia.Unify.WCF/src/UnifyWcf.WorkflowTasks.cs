/*
 * Gathers a user's workflow tasks from an external workflow engine and keeps per-item statuses in
 * the database. The two status readers call stored procedures through the shared connection and
 * transaction they are given. SetItemStatusIfAllowed runs one live check per status, such as
 * reminders, shares, links, templates or subscriptions, and writes the status through the
 * hierarchy module only if no check stops it. Workflow_GetUserTasks reads tenant settings to
 * choose one of two engine web services, builds a client through CreateServiceClient and maps each
 * returned task into a WorkflowTask. Service errors are logged, and so are exceptions, which are
 * swallowed; callers always get a list, possibly empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using wpcommon;
using inPoint.Common.DocTemplates;
using inPoint.Fulltext;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using inPoint.Web.Secure;
using workplace.server.docdeskmodule;
using inPoint.Common;
using Messages;


namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// NORNENIA WCF Hi-level service implementation.
    /// </summary>
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Writes itemStatus for item through HierarchyModule.ItemStatus_SetItemStatus at the end
        /// of the method, unless a check for that status returns early. The checks run only when
        /// propagateToContainer is false and use the caller's db and tx, so they see rows the
        /// transaction has not yet committed. Statuses not named in the switch fall through and are
        /// written with no check.
        /// </summary>
        private void SetItemStatusIfAllowed(NorneniaDBConnection db, IDbTransaction tx, ItemURI item, ItemStatuses itemStatus, bool propagateToContainer)
        {
            // With propagateToContainer true the switch is skipped, so the status is written
            // straight away whatever the item's reminders, shares or links are.
            if (!propagateToContainer)
            {
                var eid = item.ShortUrl;
                switch (itemStatus)
                {
                    //nếu là DangTheoDoi thì kiểm tra xem đối tượng này có task nào đang theo dõi (active) ko, nếu ko có thì thay đổi trạng thái
                    case ItemStatuses.DangTheoDoi:
                        // The count is filtered only by the item's short URL, with every other
                        // filter passed as null. One or more reminders is enough to leave the
                        // status untouched.
                        int val = DataAccess.GetRemindersCount(db, tx, null, null, null, null, null, eid, false);
                        if (val > 0)
                        {
                            return;
                        }
                        break;
                    //nếu là DaChiaSe thì kiểm tra xem đối tượng này có quyền nào chưa, nếu chưa có chi share thì thay đổi trạng thái
                    case ItemStatuses.DaChiaSe:
                        // A null list and an empty list both count as having no shares, and the
                        // code goes on to the status write.
                        List<ElementLink> sharedlinks = dataAccess.GetShareLinks(db, tx, eid);
                        if (sharedlinks != null && sharedlinks.Count > 0)
                        {
                            //CẦN CHIA SẺ THÌ KO THAY ĐỔI NỮA, CHỈ GIỮ NGUYÊN
                            return;
                        }
                        break;
                    //nếu là DaLienKet thì kiểm tra xem đối tượng này có liên kết nào chưa, nếu chưa có thì thay đổi trạng thái
                    case ItemStatuses.Linked:
                        // The current user's TenantId scopes both link lookups below, so links
                        // from other tenants are not seen.
                        NorneniaUser user = norneniaWcf.CurrentNorneniaUser;

                        //tìm item là nguồn liên kết
                        HierarchyModule.ItemLinks.ItemLinkDataAccess linkDAL = new HierarchyModule.ItemLinks.ItemLinkDataAccess();
                        // Looks up links where the item is the source. Only a link that is not
                        // deleted and has LinkType Ref stops the update; deleted links and other
                        // link types are ignored.
                        List<ItemLink> sourceslinks = linkDAL.FindForSource(user.TenantId, item.ShortItemUrl, item.TextEid, db, tx, null);
                        
                        if (sourceslinks != null)
                        {
                            if (sourceslinks.Count > 0)
                            {
                                if (sourceslinks.Any(x => x.Deleted == false && x.LinkType == ItemLinkType.Ref))
                                {
                                    return;
                                }
                            }
                        }

                        

                        ////tìm item là điểm đến của liên kết
                        
                        var targetlinks = linkDAL.FindForTarget(user.TenantId, item.ShortItemUrl, item.TextEid, db, tx, null);
                        // The same rule applies to links where the item is the target. One live
                        // Ref link in either direction is enough to keep the current status.
                        if (targetlinks != null)
                        {
                            if (targetlinks.Count > 0)
                            {
                                if (targetlinks.Any(x => x.Deleted == false && x.LinkType == ItemLinkType.Ref))
                                {
                                    return;
                                }
                            }
                        }
                        break;
                    //nếu là DaThamGia thì kiểm tra xem đối tượng này có task nào chưa, nếu chưa có task nào thì thay đổi trạng thái
                    case ItemStatuses.DaThamGia:

                        NorneniaUser user2 = norneniaWcf.CurrentNorneniaUser;

                        //tìm item là các task mà item này góp phần thực hiện, thử nhìn vào cột CaseId
                        HierarchyModule.ItemLinks.ItemLinkDataAccess tdal = new HierarchyModule.ItemLinks.ItemLinkDataAccess();

                        // Only links where the item is the source are read in this case, with no
                        // lookup on the target side.
                        var alltaskslinks = tdal.FindForSource(user2.TenantId, item.ShortItemUrl, item.TextEid, db, tx, null);
                        // Any link of type Case among them stops the update; the Deleted flag is
                        // not part of this test.
                        if (alltaskslinks != null && alltaskslinks.Count > 0 && alltaskslinks.Any(x => x.LinkType == ItemLinkType.Case))
                        {
                            return;
                        }
                        break;
                    //nếu là DangTao thì kiểm tra xem đối tượng này có được dùng ban hành tài liệu nào chưa
                    case ItemStatuses.DangTao:
                        NorneniaUser auserTemplate = norneniaWcf.CurrentNorneniaUser;

                        // The item is cast to string to serve as the template path filter. If even
                        // one template matches, the status is left as it is.
                        var alltemplates=DocTemplate_Find( new DocTemplateFilter() { TemplatePath=(string)item},null);
                        if (alltemplates.Any())
                        {
                            return;
                        }
                        break;
                    //nếu là Subscribed thì phải tra xem chính xác là có task là dangtheodoi nữa không, bởi trạng thái này rất dễ bị bỏ qua
                    case ItemStatuses.Subscribed:

                        //TIẾN HÀNH KIỂM TRA RIÊNG
                        if (DocDeskModule.Instance.ExistsAnySubscription(item.ShortUrl, db, tx))
                        {
                            // A subscription found for the item's short URL inside the same
                            // transaction keeps the status unchanged.
                            return;
                        }

                        break;
                }
            }

            // cập nhật trạng thái cha nếu có
            HierarchyModule.HierarchyModule.Instance.ItemStatus_SetItemStatus(db, tx, item, itemStatus, propagateToContainer);
        }

        /// <summary>
        /// Reads one status for the item by calling UNI_ITEMSTATUS_GET with its short URL, text id
        /// and the cabinet id. The procedure's return value carries the status.
        /// </summary>
        private ItemStatuses GetItemStatus(NorneniaDBConnection db, IDbTransaction tx, ItemURI item, int FromCabinetId)
        {
            string strSprocName = db.IsOracle ? ConfigurationFileManager.NorneniaDbSchema + "UNI_ITEMSTATUS_GET" : ConfigurationFileManager.NorneniaDbSchema + "UNI_ITEMSTATUS_GET";

            using (var cmd = db.CreateProc(tx, strSprocName))
            {
                cmd.AddParamIn("SHORTURL", DbType.AnsiString, item.ShortItemUrl);
                cmd.AddParamIn("TEXTEID", DbType.AnsiString, item.TextEid);
                cmd.AddParamIn("FROMCABINETID", DbType.Int32, FromCabinetId);
                // The return value is declared as a string parameter of size 500 and becomes a
                // number only after Execute has run.
                cmd.AddParam("ISEXISTED", DbType.AnsiString, ParameterDirection.ReturnValue, 500);
                int result = cmd.Execute();
                // The value is converted to int and cast to ItemStatuses without a range check.
                // For example, a returned "3" yields the enum member whose value is 3, or an
                // unnamed value if none has 3.
                return (ItemStatuses)Convert.ToInt32(cmd.GetParamValue("ISEXISTED"));
            }
        }

        /// <summary>
        /// Returns a map from short URL to status, read from the cursor of UNI_ITEMSTATUSES_GET for
        /// the given cabinet. It is filled only for items that have no Eid.
        /// </summary>
        private Dictionary<string, ItemStatuses> GetItemStatusesByUrl(NorneniaDBConnection db, IDbTransaction tx, ItemURI item, int FromCabinetId)
        {
            var list = new Dictionary<string, ItemStatuses>();

            // An item with an Eid skips the procedure entirely and gets an empty dictionary.
            if (!item.HasEid)
            {
                string strSprocName = db.IsOracle ? ConfigurationFileManager.NorneniaDbSchema + "UNI_ITEMSTATUSES_GET" : ConfigurationFileManager.NorneniaDbSchema + "UNI_ITEMSTATUSES_GET";

                using (var cmd = db.CreateProc(tx, strSprocName))
                {
                    cmd.AddParamIn("SHORTURL", DbType.AnsiString, item.ShortItemUrl);
                    cmd.AddParamIn("FROMCABINETID", DbType.Int32, FromCabinetId);
                    // The procedure returns its rows through this cursor parameter, which
                    // ExecuteReader then reads.
                    cmd.AddParamCursor("RECORDS");

                    // execute the command
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Column 0 is the short URL, defaulting to an empty string; column 1
                            // is the status, defaulting to 0 before the cast.
                            string shorturl = GetValue(dr, 0, "");
                            ItemStatuses status = (ItemStatuses)ConvertValue(dr, 1, 0);
                            // Dictionary.Add throws ArgumentException if the cursor returns the
                            // same short URL twice, and that ends the whole read.
                            list.Add(shorturl, status);
                        }
                    }
                }
            }
            // Empty when the item has an Eid or the procedure returns no rows.
            return list;
        }

        /// <summary>
        /// Gets the user tasks for widget "Công việc đang chờ"
        /// </summary>
        /// <returns></returns>
        public List<WorkflowTask> Workflow_GetUserTasks()
        {
            
            log.MyInfo("CHƯA HOÀN THIỆN HÀM NÀY KHI CHƯA CÓ ĐIỆN RIÊNG BIỆT BỞI KHI NGƯỜI TA CÓ ĐIỆN ĐANG HOẠT ĐỘNG THÌ MỚI NÊN GỌI - AN - ĐẰNG Ý GỌI TỪ modDQT.js", "Workflow_GetUserTasks");

            //cấu trúc dữ liệu trả về
            List<WorkflowTask> ret = new List<WorkflowTask>();
            // Set to empty before the try so the catch block can always log it, even when reading
            // the user fails.
            string outUsername = string.Empty;
            try
            {
                

                NorneniaUser user = norneniaWcf.CurrentNorneniaUser;
                // The domain part of the logon name is removed, and the bare name is what both
                // engine services receive as the user.
                outUsername = AuthHelper.GetUserNameWithoutDomain(user.DownLevelLogonName);
                log.Debug("outUsername: " + outUsername);

                // If tasks are not visible to this user, no service is called and an empty list is
                // returned.
                bool groupsVisible = Workflow_VisibleForUser();

                if (groupsVisible)
                {
                    List<String> applicationNames = null;
                    // AXNEnabledApplications holds a comma-separated list of application names.
                    // When the setting is null, applicationNames stays null and neither branch
                    // below calls a service.
                    String settingsapp = GetSettingsProvider(user.TenantId)[SettingsName.AXNEnabledApplications];
                    if (settingsapp != null)
                    applicationNames = settingsapp.ExtractFromCommaSeperated();
                    
                    log.Debug("Application names: " + applicationNames.ToJsonString());
                    log.Debug("AxonivyV70IsInUse: " + wpcommon.ConfigurationFileManager.AxonivyV70IsInUse);

                    // The ConfigurationFileManager flag chooses the service. When it is false, the
                    // HSService endpoint under AXNUrlBase is used; when it is true, the
                    // TaskService endpoint under AXNUrlBaseV70 is used.
                    if (!wpcommon.ConfigurationFileManager.AxonivyV70IsInUse)
                    {
                        String FilterAxonivyUrlBase = GetSettingsProvider(user.TenantId)[SettingsName.AXNUrlBase];
                        log.Debug("FilterAxonivyUrlBase: " + FilterAxonivyUrlBase);

                        if (!string.IsNullOrEmpty(FilterAxonivyUrlBase) && applicationNames != null && applicationNames.Count > 0)
                        {
                            string serviceUrl = FilterAxonivyUrlBase.EndsWith("/") ? FilterAxonivyUrlBase.Substring(0, FilterAxonivyUrlBase.Length - 1) : FilterAxonivyUrlBase;
                            serviceUrl = string.Format("{0}{1}", serviceUrl, @"/HSService");
                            log.Debug("serviceUrl: " + serviceUrl);
                            var client = CreateServiceClient<AxonivyHSService.HSServiceClient, AxonivyHSService.HSService>(serviceUrl, (binding, address) => new AxonivyHSService.HSServiceClient(binding, address));
                            // Asks for the tasks of all enabled applications for the bare user
                            // name in a single call.
                            var res=client.findTasks(applicationNames.ToArray(), outUsername);
                            if (res != null)
                            {
                                if (res.tasks != null)
                                {
                                    if (res.tasks.Length > 0)
                                    {
                                        // Each task is copied field by field, in the order
                                        // returned, into a new WorkflowTask that is added to the
                                        // result.
                                        foreach (var task in res.tasks)
                                        {
                                            var wt = new WorkflowTask()
                                            {
                                                ActivatorName = task.activatorName,
                                                ApplicationName = task.applicationName,
                                                CaseCreatorUserName = task.caseCreatorUserName,
                                                CaseDescription = task.caseDescription,
                                                CaseId = task.caseId,
                                                CaseName = task.caseName,
                                                CasePriority = task.casePriority,
                                                CaseStartTimestamp = task.caseStartTimestamp,
                                                CaseState = task.caseState,
                                                Description = task.description,
                                                DisplayDescriptionTemplate = task.displayDescriptionTemplate,
                                                ExpirePriority = task.expiryPriority,
                                                FullRequestPath = task.fullRequestPath,
                                                Id = task.id,
                                                ExpiryTimeStamp = task.expiryTimestamp,
                                                Name = task.name,
                                                Priority = task.priority,
                                                StartTimeStamp = task.startTimeStamp,
                                                State = task.state,
                                                WorkerFullName = task.workerFullName,
                                                WorkerUserName = task.workerUserName
                                            };
                                            ret.Add(wt);
                                        }
                                    }
                                }
                            }
                            if (res != null)
                            {
                                // Error texts are joined one per line into a single log entry.
                                // Tasks from the same response are still returned and nothing is
                                // thrown.
                                if (res.errors != null && res.errors.Length > 0)
                                {
                                    StringBuilder sbex = new StringBuilder();
                                    foreach (var err in res.errors)
                                    {
                                        sbex.AppendLine(err.text);
                                    }
                                    log.Error(sbex.ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        String settingsFilterAxonivyV70UrlBase2 = GetSettingsProvider(user.TenantId)[SettingsName.AXNUrlBaseV70];
                        log.Debug("settingsFilterAxonivyV70UrlBase2: " + settingsFilterAxonivyV70UrlBase2);

                        if (!string.IsNullOrEmpty(settingsFilterAxonivyV70UrlBase2) && applicationNames != null && applicationNames.Count > 0)
                        {
                            string serviceUrl = settingsFilterAxonivyV70UrlBase2.EndsWith("/") ? settingsFilterAxonivyV70UrlBase2.Substring(0, settingsFilterAxonivyV70UrlBase2.Length - 1) : settingsFilterAxonivyV70UrlBase2;
                            // The V70 service lives under the same kind of trimmed base URL, with
                            // /TaskService appended.
                            serviceUrl = string.Format("{0}{1}", serviceUrl, @"/TaskService");
                            log.Debug("serviceUrl: " + serviceUrl);
                            var client = CreateServiceClient<TaskServiceClient, AxonivyTaskService.TaskService>(serviceUrl, (binding, address) => new TaskServiceClient(binding, address));
                            // Sends the bare user name and the enabled applications as search
                            // criteria, with an empty JSON object as the query and int.MaxValue as
                            // the third argument.
                            var res = client.FindTasksByCriteria(
                                false,0,int.MaxValue,
                                new Nornenia.Unify.WCF.AxonivyTaskService.taskSearchCriteria()
                                {
                                    involvedUsername=outUsername,
                                    involvedApplications=applicationNames.ToArray(),
                                    jsonQuery=@"{}"
                                }
                                );
                            if (res != null)
                            {
                                if (res.ivyTasks != null)
                                {
                                    if (res.ivyTasks.Length > 0)
                                    {
                                        foreach (var task in res.ivyTasks)
                                        {
                                            var wt = new WorkflowTask()
                                            {
                                                ActivatorName = task.activatorName,
                                                ApplicationName = task.applicationName,
                                                CaseCreatorUserName = task.caseCreatorUserName,
                                                CaseDescription = task.caseDescription,
                                                CaseId = task.caseId,
                                                CaseName = task.caseName,
                                                CasePriority = task.casePriority,
                                                CaseStartTimestamp = task.caseStartTimestamp,
                                                CaseState = task.caseState,
                                                Description = task.description,
                                                DisplayDescriptionTemplate = task.displayDescriptionTemplate,
                                                ExpirePriority = task.expirePriority,
                                                FullRequestPath = task.fullRequestPath,
                                                Id = task.id,
                                                Name = task.name,
                                                Priority = task.priority,
                                                StartTimeStamp = task.startTimestamp,
                                                State = task.state,
                                                WorkerFullName = task.workerFullName,
                                                WorkerUserName = task.workerUserName
                                            };
                                            ret.Add(wt);
                                        }
                                    }
                                }
                            }
                            if (res != null)
                            {
                                if (res.errors != null && res.errors.Length > 0)
                                {
                                    StringBuilder sbex = new StringBuilder();
                                    foreach (var err in res.errors)
                                    {
                                        // Each error adds its type and code, followed by its help
                                        // and user texts. The whole set is logged once, as in the
                                        // other branch.
                                        sbex.AppendFormat("{0} {1}", err.errorType, err.errorCode);
                                        AppendErrorField(sbex, "helpText", err.helpText, err.helpTextData);
                                        AppendErrorField(sbex, "userText", err.userText, err.userTextData);
                                    }
                                    log.Error(sbex.ToString());
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Any exception, including one from the service call, is logged with the user name
                // and swallowed. Tasks already added stay in the result.
                log.Exception(ex, "outUsername: " + outUsername.ToStringEx());
            }
            log.MyInfo("FINISH", "Workflow_GetUserTasks");
            log.Debug("outWorkflowTasks: " + ret.ToJsonString());
            // Never null; it is empty when the user sees no tasks, no service is configured, or a
            // failure happened before any task was mapped.
            return ret;
        }

        #region Axonivy gateway

    

        /// <summary>
        /// Builds a basic HTTP client for an engine endpoint. The createServiceClient factory does
        /// the construction, so one method serves both generated client types.
        /// </summary>
        private T CreateServiceClient<T, Contract>(string axnUrl, Func<System.ServiceModel.Channels.Binding, EndpointAddress, T> createServiceClient) where T : ClientBase<Contract> where Contract : class
        {

            // Credentials come from the appSetting and decryptedSetting fields. Both must be
            // non-empty for any credentials or security mode to be applied.
            var axnUsername = appSetting;
            var axnPassword = decryptedSetting;

            var isAxnCredentialSpecified = !string.IsNullOrEmpty(axnUsername) && !string.IsNullOrEmpty(axnPassword);

            var binding = new BasicHttpBinding();
            // The client credential type is set to Basic in every case, but it takes effect only
            // when Security.Mode is changed below.
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            // All reader quotas and size limits are raised to int.MaxValue, so large task lists
            // and deep responses are not rejected for their size.
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;

            if (isAxnCredentialSpecified)
            {
                // An https engine URL takes Transport security; a plain http one keeps
                // TransportCredentialOnly, which sends Basic credentials without HTTPS.
                binding.Security.Mode = axnUrl.StartsWith(Uri.UriSchemeHttps + ":", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.TransportCredentialOnly;
            }

            var endpoint = new EndpointAddress(axnUrl);
            // The binding has to be fully set up before this call, because the factory builds the
            // client from it and the endpoint.
            var client = createServiceClient(binding, endpoint);

            if (isAxnCredentialSpecified)
            {
                // User name and password are set on the client after it is built and are sent with
                // each request made through it.
                client.ClientCredentials.UserName.UserName = axnUsername;
                client.ClientCredentials.UserName.Password = axnPassword;
            }

            // A new client is built on every call.
            return client;
        }
        #endregion

   
        
    }

}
