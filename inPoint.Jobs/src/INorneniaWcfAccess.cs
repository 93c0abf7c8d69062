/*
 * Declares disposable access to a repository service over WCF. It covers configuring the channel
 * factory from a binding configuration name and endpoint address, attaching custom address headers
 * and resetting connections. Its repository calls create items, set rights and security rules, and
 * read hierarchy information.
 */
using Nornenia.Security;
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;

namespace inPoint.Jobs
{
    public interface INorneniaWcfAccess : IDisposable
    {
        void ConfigureNorneniaWcfFactory(string bindingConfigurationName, string endpointAddressUri);

        /// <summary>
        /// WCF address headers, settable so callers can swap the whole array.
        /// </summary>
        AddressHeader[] CustomHeaders { get; set; }

        void ResetConnections();

        [Obsolete("This method was replaced with UnifyWCF.ElementIsNameUnique! Will be removed after 2020.4!")]
        bool ItemIsNameUnique(string parentUri, string newItemName);

        void RepositoryCreateItem(Nornenia.Unify.Common.HierarchyElement newElement, Nornenia.API.ItemURI parentItemUri);
        void RepositorySetSecurity(string itemUri, List<AssignedRights> rights, bool overwriteChildAcls);
        /// <summary>
        /// The returned int is a rule id, as later calls take a ruleId.
        /// </summary>
        int RepositoryCreateItemSecurityRule(string itemUri, string name, string desc);
        void RepositoryDefineSecurityRuleParameters(string itemUri, int ruleId, List<SecurityRuleParam> secparam);
        void RepositorySetSecurityRule(string itemUri, SecurityRule rule, List<AssignedRights> rights);
        void RepositoryReevaluateSecurity(string itemUri);
        List<SecurityRule> RepositoryGetElementFormatSecurityRules(int formatId);
        List<SecurityRule> RepositoryGetItemSecurityRules(string itemUri);
        HierarchyCommon.HierarchyInfo AdminGetHierarchy(int hierarchyId);
        /// <summary>
        /// Rule ids are passed in the wanted order, and a bool reports the outcome.
        /// </summary>
        bool RepositorySetRulesOrder(string itemUri, int[] ruleIdsInOrder);
    }
}
