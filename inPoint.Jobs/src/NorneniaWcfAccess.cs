using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using log4net;
using Nornenia.API;
using Nornenia.Security;
using Nornenia.WCF;
using workplace.server.usermodule;

namespace inPoint.Jobs
{
    /// <summary>
    /// The repository calls of CreateFromTemplateWorker. The job runs in the job-manager process, beside the
    /// modules NorneniaWCF uses, so the calls go to a NorneniaWCF instance in this process rather than over a
    /// channel: the configured binding and endpoint are kept (and logged) but no channel is opened.
    /// The user is the one named by the "InproUserName" custom header (as the service would read it from the
    /// message); without that header the calls run as the root user.
    /// </summary>
    internal class NorneniaWcfAccess : INorneniaWcfAccess
    {
        internal const string UserNameHeader = "InproUserName";

        private readonly ILog m_log;
        private readonly ICommunicationHelper m_communicationHelper;
        private AddressHeader[] m_customHeaders;
        private string m_bindingConfigurationName;
        private string m_endpointAddressUri;
        private NorneniaWCF m_wcf;

        public NorneniaWcfAccess(ILog log, ICommunicationHelper helper)
        {
            m_log = log ?? throw new ArgumentNullException(nameof(log));
            m_communicationHelper = helper ?? throw new ArgumentNullException(nameof(helper));
        }

        public void ConfigureNorneniaWcfFactory(string bindingConfigurationName, string endpointAddressUri)
        {
            m_bindingConfigurationName = bindingConfigurationName;
            m_endpointAddressUri = endpointAddressUri;
            m_log.Debug("NorneniaWCF client " + bindingConfigurationName + " at " + endpointAddressUri + " (served in this process)");
            ResetConnections();
        }

        public AddressHeader[] CustomHeaders
        {
            get { return m_customHeaders; }
            set
            {
                m_customHeaders = value;
                // The next call runs as the user of the new headers.
                ResetConnections();
            }
        }

        public void ResetConnections()
        {
            m_wcf = null;
        }

        public void Dispose()
        {
            ResetConnections();
        }

        /// <summary>The user named by the InproUserName header, or null when there is none.</summary>
        internal string ImpersonatedUserName
        {
            get
            {
                AddressHeader header = m_customHeaders?.FirstOrDefault(h => h != null && h.Name == UserNameHeader);
                if (header == null) return null;
                // The header's text, read as XML: Mono writes the value as a <string> element inside the header and
                // its GetValue<string>() does not read it back.
                using (var reader = header.GetAddressHeaderReader())
                {
                    var doc = new System.Xml.XmlDocument();
                    doc.Load(reader);
                    return doc.DocumentElement.InnerText;
                }
            }
        }

        private NorneniaWCF Wcf
        {
            get
            {
                if (m_wcf == null)
                {
                    string userName = ImpersonatedUserName;
                    if (string.IsNullOrEmpty(userName))
                    {
                        userName = NorneniaUser.GetRootUser().Name;
                    }
                    IPrincipalInfo user = Manager.GetUserByName(userName)
                        ?? throw new InvalidOperationException("NorneniaWCF user '" + userName + "' not found");
                    m_wcf = new NorneniaWCF(user);
                }
                return m_wcf;
            }
        }

        [Obsolete("This method was replaced with UnifyWCF.ElementIsNameUnique! Will be removed after 2020.4!")]
        public bool ItemIsNameUnique(string parentUri, string newItemName)
        {
            // The name is unique when no existing item was found under the parent.
            NameUniqueResult result = Wcf.ItemIsNameUnique(parentUri, newItemName);
            return string.IsNullOrEmpty(result?.FoundItemUri);
        }

        public void RepositoryCreateItem(Nornenia.Unify.Common.HierarchyElement newElement, ItemURI parentItemUri)
        {
            if (newElement == null) throw new ArgumentNullException(nameof(newElement));
            if (parentItemUri == null) throw new ArgumentNullException(nameof(parentItemUri));
            // The caller reads the new item's address from the element.
            newElement.ItemUri = Wcf.RepositoryCreateItem((string)parentItemUri, newElement.ToNameValueList());
        }

        public void RepositorySetSecurity(string itemUri, List<AssignedRights> rights, bool overwriteChildAcls)
        {
            Wcf.RepositorySetSecurity(itemUri, rights, overwriteChildAcls);
        }

        public int RepositoryCreateItemSecurityRule(string itemUri, string name, string desc)
        {
            return Wcf.RepositoryCreateItemSecurityRule(itemUri, name, desc);
        }

        public void RepositoryDefineSecurityRuleParameters(string itemUri, int ruleId, List<SecurityRuleParam> secparam)
        {
            Wcf.RepositoryDefineSecurityRuleParameters(itemUri, ruleId, secparam);
        }

        public void RepositorySetSecurityRule(string itemUri, SecurityRule rule, List<AssignedRights> rights)
        {
            Wcf.RepositorySetSecurityRule(itemUri, rule, rights);
        }

        public void RepositoryReevaluateSecurity(string itemUri)
        {
            Wcf.RepositoryReevaluateSecurity(itemUri);
        }

        public List<SecurityRule> RepositoryGetElementFormatSecurityRules(int formatId)
        {
            return Wcf.RepositoryGetElementFormatSecurityRules(formatId);
        }

        public List<SecurityRule> RepositoryGetItemSecurityRules(string itemUri)
        {
            return Wcf.RepositoryGetItemSecurityRules(itemUri);
        }

        public HierarchyCommon.HierarchyInfo AdminGetHierarchy(int hierarchyId)
        {
            return Wcf.AdminGetHierarchy(hierarchyId);
        }

        public bool RepositorySetRulesOrder(string itemUri, int[] ruleIdsInOrder)
        {
            return Wcf.RepositorySetRulesOrder(itemUri, ruleIdsInOrder);
        }
    }
}
