/*
 * Gets the current user's available workflows from an external process engine, lists web service
 * starts for root users, and creates or updates a report document. Workflow_GetUserWorkflows first
 * calls Workflow_VisibleForUser, then reads tenant settings for the subscribed application list
 * and a host. A configuration flag decides which of two SOAP services it queries. Results are
 * mapped into API.Workflow objects, and errors returned by the service are logged rather than
 * thrown. The other two public operations turn any failure into a fault through
 * BuildFaultException, while Workflow_GetUserWorkflows swallows exceptions and returns whatever it
 * had collected.
 */
using Newtonsoft.Json;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.API;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Text;
using System.Configuration;
using IHS = Nornenia.Unify.WCF.AxonivyHSService.HSService;
using HSClient = Nornenia.Unify.WCF.AxonivyHSService.HSServiceClient;
using IPSS = Nornenia.Unify.WCF.AxonivyProcessStartService.ProcessStartService;
using PSSClient = Messages.HsServiceChannelFactory;
using static Nornenia.Unify.Common.Extensions;
using wpcommon;
using System.Data.SqlClient;



namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Adds one text field of a process start error to the HTML error log. Empty or null text
        /// adds nothing. Without args it writes tag=text inline. With args it writes the tag and an
        /// indented block of the args joined by ", ". If that join throws, it writes the raw text
        /// instead. The closing tag at the end is appended after either branch.
        /// </summary>
        private static void AppendErrorField(StringBuilder b, string tag, string text, object[] args)
        {
            if (string.IsNullOrEmpty(text)) return;

            if (args == null)
                b.AppendFormat("<div>{0}={1}</div>", tag, text);
            else
            {
                b.AppendFormat("<div>{0}<br/>", tag);
                try
                {
                    b.AppendFormat("<div style='margin-left: 2em;'>{0}</div>", args.ToStringJoin(", "));
                }
                catch
                {
                    b.Append(text);
                }
            }
            b.Append("</div>");
        }

        /// <summary>
        /// Returns an empty list when the report menu is hidden, when no host is configured or when
        /// no applications are subscribed. Exceptions are only logged, so a failure partway through
        /// returns the workflows added before it.
        /// </summary>
        public List<API.Workflow> Workflow_GetUserWorkflows()
        {
            MyInfo(log);
            List<API.Workflow> result = new List<API.Workflow>();
            // Placeholder so the catch block's log message still has a value if the failure
            // happens before the real name is read.
            string currentUserName = "userName_in_catch";
            

            try
            {
                var user = norneniaWcf.CurrentNorneniaUser;
                // The name without its domain is the involved username sent to either service.
                currentUserName = AuthHelper.GetUserNameWithoutDomain(user.DownLevelLogonName);
                Debug(log, () => $"currentUserName[{currentUserName}]");

                if (Workflow_VisibleForUser())
                {
                    // Groups the query inputs so they can be logged as one object. The application
                    // list comes from a comma-separated tenant setting.
                    var reportingInformationParams = new
                    {
                        reportingUserName = currentUserName,
                        subscribedIvyApps = GetSettingsProvider(user.TenantId)[SettingsName.InvolvedIvyApplications]?.ExtractFromCommaSeperated()
                    };
                    Debug(log, () => reportingInformationParams);
                    Debug(log, () => $"Nach Aufruf von listWorkflowReportInformation");

                    // The flag chooses the ProcessStartService on the B2B SOAP endpoint. Otherwise
                    // the HS service on the workflow report host is used. Both paths need a
                    // non-empty host and at least one subscribed application.
                    if (wpcommon.ConfigurationFileManager.AxonivyV70IsInUse)
                    {
                        var soapHost = GetSettingsProvider(user.TenantId)[SettingsName.Axonivy_B2B_Engine_SOAP_Endpoint];
                        Debug(log, () => $"окружение soapHost {soapHost}");

                        if (!string.IsNullOrEmpty(soapHost) && reportingInformationParams.subscribedIvyApps.Count > 0)
                        {
                            var pssHost = soapHost.EndsWith("/") ? soapHost.Substring(0, soapHost.Length - 1) : soapHost;
                            var address = $"{pssHost}/IvyProcessStartService";
                            Debug(log, () => $"окружение address {address}");
                            var soap = CreateServiceClient<PSSClient, IPSS>(address, (b, a) => new PSSClient(b, a));
                            var searchCriteria = new Nornenia.Unify.WCF.AxonivyProcessStartService.processSearchCriteria
                            {
                                involvedApplications = reportingInformationParams.subscribedIvyApps.ToArray(),
                                involvedUsername = reportingInformationParams.reportingUserName
                            };

                            var reportingInformation = soap.findProcessesStartsByCriteria(false, null, searchCriteria);
                            // The null-conditional chain compared with true treats a null response
                            // or a null list the same as an empty result.
                            if (reportingInformation?.processStarts?.Any() == true)
                            {
                                foreach (var pStart in reportingInformation.processStarts)
                                {
                                    API.Workflow workflow = new API.Workflow()
                                    {
                                        Id = pStart.id,
                                        Name = pStart.name,
                                        StartLink = pStart.startLink,
                                        Description = pStart.description,
                                        FullRequestPath = pStart.fullRequestPath,
                                    };
                                    result.Add(workflow);
                                }
                            }

                            // Errors do not discard the starts already added. All errors of one
                            // response are collected into a single HTML log entry.
                            if (reportingInformation?.errors != null && reportingInformation.errors.Any())
                            {
                                var errorMessage = new StringBuilder();
                                foreach (var e in reportingInformation.errors)
                                {
                                    var type = e.errorType;
                                    var code = e.errorCode;

                                    // An ERROR with code 10016 is skipped entirely unless debug
                                    // logging is on. Every other type or code is always logged.
                                    if (type == Nornenia.Unify.WCF.AxonivyProcessStartService.wsErrorType.ERROR && code == 10016)
                                    {
                                        // Fehler 10016 nur bei aktiviertem Debug-Log ausgeben
                                        if (!log.IsDebugEnabled) continue;
                                    }

                                    // Each error begins with its type and code in brackets,
                                    // followed by its help field and its user field.
                                    errorMessage.AppendFormat("<div>{0}[{1}]", type, code);
                                    AppendErrorField(errorMessage, "help", e.helpText, e.helpTextData);
                                    AppendErrorField(errorMessage, "user", e.userText, e.userTextData);
                                }
                                Error(log, () => errorMessage.ToString());
                            }

                        }
                    }
                    else
                    {
                        var wsHost = GetSettingsProvider(user.TenantId)[SettingsName.IvyWorkflowReport_Host];
                        Debug(log, () => $"окружение wsHost {wsHost}");
                        if (!string.IsNullOrEmpty(wsHost) && reportingInformationParams.subscribedIvyApps.Count > 0)
                        {
                            var ws = wsHost.EndsWith("/") ? wsHost.Substring(0, wsHost.Length - 1) : wsHost;

                            var address = $"{ws}/IvyHSService";
                            Debug(log, () => $"окружение address {address}");
                            // The client is created and queried in one expression, with the same
                            // application array and username as the other path.
                            var reportingInformation = CreateServiceClient<HSClient, IHS>(address, (b, a) => new HSClient(b, a))
                                .findProcesses(reportingInformationParams.subscribedIvyApps.ToArray(),
                                    reportingInformationParams.reportingUserName);

                            if (reportingInformation != null)
                            {
                                if (reportingInformation.processes != null)
                                {
                                    if (reportingInformation.processes.Any())
                                    {
                                        foreach (var p in reportingInformation.processes)
                                        {
                                            API.Workflow workflow = new API.Workflow()
                                            {
                                                Id = p.id,
                                                Name = p.name,
                                                DisplayName = p.displayName,
                                                StartLink = p.link,
                                                Description = p.description
                                            };

                                            var links = p.link.Split('/');
                                            if (links != null && links.Length > 4)
                                            {
                                                workflow.FullRequestPath = string.Join("/", links.Skip(links.Length - 3).ToArray());
                                            }

                                            result.Add(workflow);
                                        }

                                    }
                                }
                            }
                            // Errors from the HS service carry plain text. They are logged as one
                            // entry with one line per error.
                            if (reportingInformation != null && reportingInformation.errors != null)
                            {
                                if (reportingInformation.errors.Any())
                                {
                                    var errorMessage = new StringBuilder();

                                    foreach (var e in reportingInformation.errors)
                                    {
                                        errorMessage.AppendLine(e.text);
                                    }
                                    Error(log, () => errorMessage.ToString());
                                }
                            }
                        }
                    }
                }
            
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so the caller receives the partial or
                // empty result list.
                Exception(log, ex, $"Fehler beim Auslesen der Workflow-Aktivitäten. currentUserName [{currentUserName.ToStringEx()}]");
            }
            MyInfo(log);

            Debug(log, () => result);

            return result;
        }

        /// <summary>
        /// Only root users may list starts, and this operation always uses the HS service, whatever
        /// the version flag says. The Forbidden and Configuration exceptions are thrown inside the
        /// try block, so they also reach the caller as faults built with the starts-loading error
        /// text.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> Workflow_ListWebServiceStarts()
        {
            MyInfo(log);
            List<string> result = new List<string>();
            try
            {
                var user = norneniaWcf.CurrentNorneniaUser;
                if (norneniaWcf.IsRoot(user))
                {
                    // The same workflow report host setting as the HS path of
                    // Workflow_GetUserWorkflows.
                    var wsHost = GetSettingsProvider(user.TenantId)[SettingsName.IvyWorkflowReport_Host];

                    if (!string.IsNullOrEmpty(wsHost))
                    {
                        Debug(log, () => $"окружение wsHost {wsHost}");
                        // Trims one trailing slash before the service name is appended, as in the
                        // other paths.
                        var ws = wsHost.EndsWith("/") ? wsHost.Substring(0, wsHost.Length - 1) : wsHost;


                        var address = $"{ws}/IvyHSService";
                        Debug(log, () => $"окружение address {address}");

                        var soap = CreateServiceClient<HSClient, IHS>(address, (b, a) => new HSClient(b, a));
                        result = soap.listWorkflowStarts().ToList();
                    }
                    else
                    {
                        throw new inPointException(inPointStatus.Configuration, Texts.Workflows_NoAvailable);
                    }
                }
                else
                {
                    throw new inPointException(inPointStatus.Forbidden, $"Web service request by [{user.Name}] is forbidden");
                }
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, Texts.Workflows_StartsLoadingError, nameof(Workflow_ListWebServiceStarts));
            }
            MyInfo(log);

            Debug(log, () => result);
            return result;
        }

        /// <summary>
        /// Visibility comes from the tenant's ReportMenu_Display setting, evaluated for the current
        /// user's id. Workflow_GetUserWorkflows depends on this check before querying any service.
        /// </summary>
        public bool Workflow_VisibleForUser()
        {
            MyInfo(log);
            var user = norneniaWcf.CurrentNorneniaUser;
            var result = GetSettingsProvider(user.TenantId).IsVisible(SettingsName.ReportMenu_Display, (int)user.Id);
            MyInfo(log);
            Debug(log, () => result);
            return result;
        }


        /// <param name="hidden">Vorgang verbergen</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Workflow_CreateOrUpdateReport(string reportItemUri, List<string> documentsInWFCaseItemUris, string reportDisplayName, string reportFilePath, bool hidden)
        {
            MyInfo(log);
            // Logs every input before the call so a failed report can be traced to its arguments.
            Debug(log, () => $"executed with [reportItemUri = {reportItemUri.ToStringEx()}; reportDisplayName = {reportDisplayName.ToStringEx()}; reportFilePath = {reportFilePath.ToStringEx()}; hidden = {hidden}; documentsInWFCaseItemUris.Count = {documentsInWFCaseItemUris.ToStringEx()}]");

            try
            {

                // All the work is done by CreateDocument. The hidden flag is passed through, and
                // its string result is returned unchanged.
                var result = CreateDocument(reportItemUri, documentsInWFCaseItemUris, reportDisplayName, reportFilePath, true, hidden, null);

                MyInfo(log);
                Debug(log, () => $"result = {result}");
                return result;
            }
            catch (Exception ex)
            {
                // Any failure becomes a fault whose message repeats every input, including the
                // count of case documents.
                throw BuildFaultException(ex, $"Ошибка формирования отчета userReportItemUri[{reportItemUri.ToStringEx()}] userReportDisplayName[{reportDisplayName.ToStringEx()}] userReportFilePath[{reportFilePath.ToStringEx()}] hidden[{hidden}], Documents.Count[{documentsInWFCaseItemUris.ToStringEx()}]", nameof(Workflow_CreateOrUpdateReport));
            }
        }


    }
}
