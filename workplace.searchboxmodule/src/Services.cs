/*
 * Exposes the search box module as a MarshalByRefObject, so callers in another application domain
 * or across remoting can use an instance by reference. The class holds no fields: apart from
 * GetRepositoryFieldList, which goes to the hierarchy module's services, every method forwards its
 * arguments to the SearchBoxModule singleton from instance() or to its DataAccess object. Many
 * methods first write a debug line through Logger.Log. The lookup methods run their forwarded call
 * inside a NorneniaStopWatch. Any state the calls share lives behind SearchBoxModule.instance(),
 * not here.
 */
using System;
using System.Text;
using System.Data;
using System.Reflection;
using System.Collections.Generic;

using Nornenia;
using Nornenia.API;
using Nornenia.Forms;

using log4net;
using wpcommon;
using SearchBoxCommon;
using HierarchyCommon;
using workplace.AccessControlCommon;
using System.Collections;
using System.Resources;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace workplace.searchboxmodule
{
    public class Services : MarshalByRefObject
    {
        /// <summary>
        /// The constructor sets nothing up; each method reaches the module through the static
        /// SearchBoxModule.instance() accessor on every call.
        /// </summary>
        public Services() { }

        /// <summary>
        /// Execute search - including fulltext search
        /// </summary>
        public void Search(NorneniaUserId norneniaUserId, string sessionId, SearchForm sf, ResultModeType rtype, Dictionary<int, string> sortValues)
        {
            SearchBoxModule.instance().Search(norneniaUserId, sessionId, sf, rtype, sortValues);
        }

        /// <summary>
        /// Forwards the form id, name, description, both flags, guid and form type in the order
        /// received; this layer changes none of them.
        /// </summary>
        public void UpdateSearchForm(int sfID, string sfName, string sfDescription, bool showFirstDoc, bool enableEditingPK, int guid, FormType2 formType)
        {
            Logger.Log.Debug("UpdateSearchForm");
            SearchBoxModule.instance().UpdateSearchForm(sfID, sfName, sfDescription, showFirstDoc, enableEditingPK, guid, formType);
        }

        public void UpdateRecentQuery(SearchForm sf)
        {
            // sf must not be null: its Name is read for this log line before the module is called,
            // so a null form throws a NullReferenceException here.
            Logger.Log.Debug("UpdateRecentQuery " + sf.Name);
            SearchBoxModule.instance().UpdateRecentQuery(sf);
        }

        /// <summary>
        /// The controls, the html and the new owner all go to the module together for the form
        /// sfID; nothing is checked at this level.
        /// </summary>
        public void SaveSearchFormControls(int sfID, SearchFormControls searchFormControls, string html, NorneniaUser newOwner)
        {
            Logger.Log.Debug("SaveSearchFormControls");
            SearchBoxModule.instance().SaveSearchFormControls(sfID, searchFormControls, html, newOwner);
        }

        public void UpdateHTMLSearchForm(int sfID, string html)
        {
            SearchBoxModule.instance().UpdateHTMLSearchForm(sfID, html);
        }

        public string GetHtmlFormTemplate(int sfID)
        {
            Logger.Log.Debug("GetHtmlFormTemplate");
            return SearchBoxModule.instance().GetHtmlFormTemplate(sfID);
        }

        /// <summary>
        /// Uses the module's GetHtmlForm overload that takes no hierarchy, level or result-format
        /// flags, with the form type fixed to WorkflowSearch; the built form's internal id comes
        /// back through formInternalId.
        /// </summary>
        public string GetHtmlWorkflowForm(NorneniaUserId norneniaUserId, int repositoryID, bool emptyForm, out string formInternalId)
        {
            Logger.Log.Debug("GetHtmlWorkflowForm " + repositoryID.ToString());
            return SearchBoxModule.instance().GetHtmlForm(norneniaUserId, repositoryID, FormType2.WorkflowSearch, emptyForm, out formInternalId);
        }

        /// <summary>
        /// Fixes the type to Classification and passes false in the two positions where the
        /// DocumentProperty overloads below pass useResultFormat and moreDocs.
        /// </summary>
        public string GetHtmlClassificationForm(NorneniaUserId norneniaUserId, int repositoryID, bool emptyForm, out string formInternalId)
        {
            Logger.Log.Debug("GetHtmlWorkflowForm " + repositoryID.ToString());
            return SearchBoxModule.instance().GetHtmlForm(norneniaUserId, repositoryID, FormType2.Classification, emptyForm, false, false, out formInternalId);
        }

        /// <summary>
        /// Same module overload as the classification form, but with the type DocumentProperty and
        /// the caller's own useResultFormat and moreDocs flags.
        /// </summary>
        public string GetHtmlDocPropertyForm(NorneniaUserId norneniaUserId, int repositoryID, bool emptyForm, bool useResultFormat, bool moreDocs, out string formInternalId)
        {
            Logger.Log.Debug("GetHtmlWorkflowForm " + repositoryID.ToString());
            return SearchBoxModule.instance().GetHtmlForm(norneniaUserId, repositoryID, FormType2.DocumentProperty, emptyForm, useResultFormat, moreDocs, out formInternalId);
        }

        /// <summary>
        /// Adds a hierarchy and level to the document property form; this overload calls the module
        /// method without the result-format and more-docs flags, while the next one passes them
        /// through.
        /// </summary>
        public string GetHtmlDocPropertyForm(NorneniaUserId norneniaUserId, int repositoryID, int hierarchyId, int levelID, bool emptyForm, out string formInternalId)
        {
            Logger.Log.Debug("GetHtmlWorkflowForm " + repositoryID.ToString());
            return SearchBoxModule.instance().GetHtmlForm(norneniaUserId, repositoryID, hierarchyId, levelID, FormType2.DocumentProperty, emptyForm, out formInternalId);

        }

        public string GetHtmlDocPropertyForm(NorneniaUserId norneniaUserId, int repositoryID, int hierarchyId, int levelID, bool emptyForm, bool useResultFormat, bool moreDocs, out string formInternalId)
        {
            Logger.Log.Debug("GetHtmlDocPropertyForm" + repositoryID.ToString());
            return SearchBoxModule.instance().GetHtmlForm(norneniaUserId, repositoryID, hierarchyId, levelID, FormType2.DocumentProperty, emptyForm, useResultFormat, moreDocs, out formInternalId);

        }

        /// <summary>
        /// The hierarchy-aware GetHtmlForm overloads take no form type from the caller and always
        /// build a Fulltext form.
        /// </summary>
        public string GetHtmlForm(NorneniaUserId norneniaUserId, int repositoryID, int hierarchyId, int levelID, bool emptyForm, out string formInternalId)
        {
            Logger.Log.Debug("GetHtmlForm " + repositoryID.ToString());
            return SearchBoxModule.instance().GetHtmlForm(norneniaUserId, repositoryID, hierarchyId, levelID, FormType2.Fulltext, emptyForm, out formInternalId);
        }

        /// <summary>
        /// Passes false in the position where the DocumentProperty overload passes moreDocs, and
        /// skips the debug log line.
        /// </summary>
        public string GetHtmlForm(NorneniaUserId norneniaUserId, int repositoryID, int hierarchyId, int levelID, bool emptyForm, bool useResultFormat, out string formInternalId)
        {
            return SearchBoxModule.instance().GetHtmlForm(norneniaUserId, repositoryID, hierarchyId, levelID, FormType2.Fulltext, emptyForm, useResultFormat, false, out formInternalId);
        }




        public SearchFormControls GetSearchFormControls(int sfID)
        {
            Logger.Log.Debug("GetSearchFormControls");
            return SearchBoxModule.instance().GetSearchFormControls(sfID);
        }


        public void DeleteSearchForm(int sfID, FormType2 formType)
        {
            Logger.Log.Debug("DeleteSearchForm");
            SearchBoxModule.instance().DeleteSearchForm(sfID, formType);
        }

        /// <summary>
        /// hierarchyOrRepositoryID is forwarded unchanged; this layer never tells a hierarchy id
        /// from a repository id, so the module call must handle both.
        /// </summary>
        public SearchForm GetSearchForm(NorneniaUserId norneniaUserId, int hierarchyOrRepositoryID, string sfName, FormType2 formType)
        {
            Logger.Log.Debug("GetSearchForm");
            return SearchBoxModule.instance().GetSearchForm(norneniaUserId, hierarchyOrRepositoryID, sfName, formType);
        }

        /// <summary>
        /// Looks a form up by name through DataAccess and returns a SearchForm, whereas the
        /// GetForm(int) overload in the forms region returns a BasicForm.
        /// </summary>
        public SearchForm GetForm(string formName)
        {
            Logger.Log.Debug("GetForm" + formName);
            return SearchBoxModule.instance().DataAccess.GetForm(formName);
        }

        public List<SearchForm> GetRecentFormsByOriginalSfID(Nornenia.API.NorneniaUser currentUser, int originalSfId)
        {
            Logger.Log.Debug("GetForm" + originalSfId.ToString());
            return SearchBoxModule.instance().DataAccess.GetRecentFormsByOriginalSfID(currentUser, originalSfId);
        }

        public bool ExistsForm(NorneniaUserId norneniaUserId, string sfName, FormType2 formType)
        {
            Logger.Log.Debug("ExistsForm");
            return SearchBoxModule.instance().ExistsForm(norneniaUserId, sfName, formType);
        }

        public SearchForm GetSearchForm(int sfID)
        {
            Logger.Log.Debug("GetSearchForm " + sfID.ToString());
            return SearchBoxModule.instance().GetSearchForm(sfID);
        }

        /// <summary>
        /// Field lists come from the hierarchy module's services, not from SearchBoxModule; this
        /// class only relays the call.
        /// </summary>
        public RepositoryFieldList GetRepositoryFieldList(int repositoryID)
        {
            Logger.Log.Debug("GetRepositoryFieldList");
            return HierarchyModule.HierarchyModule.GetServices().GetRepositoryFieldList(repositoryID);
        }

        public UserGroupList GetAssignedUsers2Form(int formID)
        {
            Logger.Log.Debug("GetAssignedUsers2Form");
            return SearchBoxModule.instance().GetAssignedUsers2Form(formID);
        }

        /// <summary>
        /// This PublishSearchform overload takes the users and groups to publish to; the
        /// one-argument overload passes only the form id to DataAccess.
        /// </summary>
        public void PublishSearchform(int formID, ArrayList usersGroups)
        {
            Logger.Log.Debug("PublishSearchform");
            SearchBoxModule.instance().DataAccess.PublishSearchform(formID, usersGroups);
        }

        /// <summary>
        /// Builds the form from a SearchForm object rather than a repository id, and hands the
        /// module a table of localized texts under the keys Message_Yes, Message_No,
        /// Message_Confirm, Caption_Delete and LastValue.
        /// </summary>
        public string GetHtmlForm(NorneniaUserId norneniaUserId, SearchForm searchForm, bool emptyForm)
        {
            Logger.Log.Debug("GetHtmlFormTemplate");

            // The resource base name is the namespace of the runtime type plus
            // ".Resources.Strings", read from that type's assembly; for a Services instance this
            // is workplace.searchboxmodule.Resources.Strings. A new ResourceManager is created on
            // every call.
            ResourceManager rm = new ResourceManager(this.GetType().Namespace + ".Resources.Strings", Assembly.GetAssembly(GetType()));
            // GetString returns null for a key missing from a resource set that exists, and
            // Hashtable accepts null values, so such a text reaches the module as a null entry
            // instead of failing here.
            Hashtable lit = new Hashtable();
            lit.Add("Message_Yes", rm.GetString("Message_Yes"));
            lit.Add("Message_No", rm.GetString("Message_No"));
            lit.Add("Message_Confirm", rm.GetString("Message_Confirm"));
            lit.Add("Caption_Delete", rm.GetString("Caption_Delete"));
            lit.Add("LastValue", rm.GetString("LastValue"));

            return SearchBoxModule.instance().GetHtmlForm(norneniaUserId, searchForm, emptyForm, lit);
        }

        /// <summary>
        /// GetLookupTableRows and the three FindLookupTableRows overloads all call
        /// DataAccess.GetLookupTableRows, adding in turn a find value, then a maximum row count,
        /// then a parent value.
        /// </summary>
        public DataTable GetLookupTableRows(Nornenia.API.NorneniaUser currentUser, int repositoryID)
        {
            Logger.Log.Debug("GetLookupTableRows");
            return SearchBoxModule.instance().DataAccess.GetLookupTableRows(currentUser, repositoryID);
        }

        public DataTable FindLookupTableRows(Nornenia.API.NorneniaUser currentUser, int repositoryID, string findValue)
        {
            Logger.Log.Debug("FindLookupTableRows");
            return SearchBoxModule.instance().DataAccess.GetLookupTableRows(currentUser, repositoryID, findValue);
        }

        public DataTable FindLookupTableRows(Nornenia.API.NorneniaUser currentUser, int repositoryID, string searchValue, int maxCount)
        {
            Logger.Log.Debug("FindLookupTableRows");
            return SearchBoxModule.instance().DataAccess.GetLookupTableRows(currentUser, repositoryID, searchValue, maxCount);
        }

        /// <summary>
        /// Uses named arguments: treeValue is null, orderARCs is true, and parentValue is cast with
        /// "as string", so a parent value that is not a string, such as the int 5, reaches the data
        /// access as null.
        /// </summary>
        public DataTable FindLookupTableRows(Nornenia.API.NorneniaUser currentUser, int repositoryId, string searchValue, object parentValue, int maxCount)
        {
            Logger.Log.Debug("FindLookupTableRows");
            return SearchBoxModule.instance().DataAccess.GetLookupTableRows(currentUser, repositoryId: repositoryId, treeValue: null, searchValue: searchValue, parentValue: parentValue as string, orderARCs: true, maxCount: maxCount);
        }

        public void PublishSearchform(int formID)
        {
            Logger.Log.Debug("PublishSearchform - formID = " + formID.ToString() + ")");
            SearchBoxModule.instance().DataAccess.PublishSearchform(formID);
        }

        public void DeletePublishedSearchform(int formID)
        {
            Logger.Log.Debug("DeletePublishedSearchform - formID = " + formID.ToString() + ")");
            SearchBoxModule.instance().DataAccess.DeletePublishedSearchform(formID);
        }

        /// <summary>
        /// GetSearchForms and GetPrivateForms both request NotNamedSearch forms; they differ only
        /// in the module method called and the list type returned.
        /// </summary>
        public List<SearchFormInfo> GetSearchForms(NorneniaUserId norneniaUserId)
        {
            return SearchBoxModule.instance().GetSearchFormsInternal(norneniaUserId, FormType2.NotNamedSearch);
        }
        public List<SearchFormInfo> GetRecentQueries(NorneniaUserId norneniaUserId)
        {
            return SearchBoxModule.instance().GetRecentQueries(norneniaUserId);
        }
        public List<SearchFormInfo> GetSavedQueries(NorneniaUserId norneniaUserId)
        {
            return SearchBoxModule.instance().GetSavedQueries(norneniaUserId);
        }
        public SearchFormList GetPrivateForms(NorneniaUserId norneniaUserId)
        {
            return SearchBoxModule.instance().GetSearchFormsList(norneniaUserId, FormType2.NotNamedSearch);
        }
        /// <summary>
        /// Same module method as GetSearchForms, but for Hidden forms.
        /// </summary>
        public List<SearchFormInfo> GetHiddenForms(NorneniaUserId norneniaUserId)
        {
            return SearchBoxModule.instance().GetSearchFormsInternal(norneniaUserId, FormType2.Hidden);
        }


        /// <summary>
        /// The two Old variants return SearchFormList objects for the Predefined and RecentQuery
        /// types, while GetSavedQueries and GetRecentQueries above use their own module methods and
        /// return List&lt;SearchFormInfo&gt;.
        /// </summary>
        public SearchFormList GetSavedQueriesOld(NorneniaUserId norneniaUserId)
        {
            return SearchBoxModule.instance().GetSearchFormsList(norneniaUserId, FormType2.Predefined);
        }
        public SearchFormList GetRecentQueriesOld(NorneniaUserId norneniaUserId)
        {
            return SearchBoxModule.instance().GetSearchFormsList(norneniaUserId, FormType2.RecentQuery);
        }

        public UserTreeNode rootnode()
        {
            return SearchBoxModule.instance().rootnode();
        }

        public List<String> GetRepositoryFormFields(int repositoryID, int hierarchyId, int levelID, FormType2 formType)
        {
            return SearchBoxModule.instance().GetRepositoryFormFields(repositoryID, hierarchyId, levelID, formType);
        }

        /// <summary>
        /// Passes 0 for both the hierarchy id and the level id, which the overload above takes from
        /// the caller.
        /// </summary>
        public List<String> GetRepositoryFormFields(int repositoryID, FormType2 formType)
        {
            return SearchBoxModule.instance().GetRepositoryFormFields(repositoryID, 0, 0, formType);
        }

        /// <summary>
        /// True when DataAccess returns any form of the given type for the repository; the form
        /// object itself is discarded.
        /// </summary>
        public bool HasForm(int repositoryID, FormType2 formType)
        {
            return SearchBoxModule.instance().DataAccess.GetFormForRepository(repositoryID, formType) != null;
        }

        public void DeleteItemLocalization(int guid)
        {
            Logger.Log.Debug("DeleteItemLocalization - guid = " + guid.ToString() + ")");
            SearchBoxModule.instance().DataAccess.DeleteItemLocalization(guid);
        }

        public void DeleteSavedQueriesAndFormsForHidden(int sfId)
        {
            Logger.Log.Debug("DeleteSavedQueriesAndFormsForHidden - sfId = " + sfId.ToString() + ")");
            SearchBoxModule.instance().DataAccess.DeleteSavedQueriesAndFormsForHidden(sfId);
        }

        /// <summary>
        /// operatorName must not be null, because ToString is called on it for the log line; the
        /// module receives null as its second argument.
        /// </summary>
        public string GetLocalizedOperatorText(string operatorName)
        {
            Logger.Log.Debug("GetLocalizedOperatorText - operatorName = " + operatorName.ToString() + ")");
            return SearchBoxModule.instance().GetLocalizedOperatorText(operatorName, null);
        }

        #region Search forms

        /// <summary>
        /// The methods of this region pass BasicForm objects and ids straight to DataAccess without
        /// logging; CreateForm returns whatever int DataAccess.CreateForm gives back for the form
        /// and tenant.
        /// </summary>
        public int CreateForm(BasicForm form, int tenantId)
        {
            return SearchBoxModule.instance().DataAccess.CreateForm(form, tenantId);
        }

        public void UpdateForm(BasicForm form)
        {
            SearchBoxModule.instance().DataAccess.UpdateForm(form);
        }

        public BasicForm GetForm(int formID)
        {
            return SearchBoxModule.instance().DataAccess.GetForm(formID);
        }

        public List<BasicForm> ListFormsInfo(FormType2 formType)
        {
            return SearchBoxModule.instance().DataAccess.ListFormsInfo(formType);
        }

        public List<BasicForm> ListFormsInfoWithXml(FormType2 formType)
        {
            return SearchBoxModule.instance().DataAccess.ListFormsInfoWithXml(formType);
        }

        public void DeleteForm(int formID)
        {
            SearchBoxModule.instance().DataAccess.DeleteForm(formID);
        }

        #endregion

        #region Lookup

        /// <summary>
        /// Each lookup call runs inside a NorneniaStopWatch built with SearchBoxModule.swLog, the
        /// call name and its key arguments; the using block disposes it when the forwarded call
        /// returns or throws.
        /// </summary>
        public List<Dictionary<string, object>> LookupGetMasterLinkRows(int masterRepID, int linkRepID, string linkRepValue, LookupOptions lookupOptions)
        {
            using (NorneniaStopWatch stopWatch = new Nornenia.NorneniaStopWatch(SearchBoxModule.swLog, "LookupGetMasterLinkRows", masterRepID, linkRepID, linkRepValue))
            {
                return SearchBoxModule.instance().LookupGetMasterLinkRows(masterRepID, linkRepID, linkRepValue, lookupOptions);
            }
        }

        public List<Dictionary<string, object>> LookupGetRows(int repositoryId, string value, LookupOptions lookupOptions)
        {
            using (NorneniaStopWatch stopWatch = new Nornenia.NorneniaStopWatch(SearchBoxModule.swLog, "LookupGetRows", repositoryId, value))
            {
                return SearchBoxModule.instance().LookupGetRows(repositoryId, value, lookupOptions);
            }
        }

        /// <summary>
        /// connection and transaction are passed on unchanged, so the update can run on a caller's
        /// open connection and transaction; both default to null.
        /// </summary>
        public bool LookupUpdateRow(string itemUriText, int repositoryId, int seqId, Dictionary<string, object> values, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            using (NorneniaStopWatch stopWatch = new Nornenia.NorneniaStopWatch(SearchBoxModule.swLog, "LookupUpdateRow", itemUriText, repositoryId, seqId))
            {
                return SearchBoxModule.instance().LookupUpdateRow(itemUriText, repositoryId, seqId, values, connection, transaction);
            }
        }

        public bool LookupDeleteRows(string itemUriText, int repositoryId, List<int> seqIds, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // Only the item text and the repository id are given to the stopwatch; seqIds go to
            // the module alone.
            using (NorneniaStopWatch stopWatch = new Nornenia.NorneniaStopWatch(SearchBoxModule.swLog, "LookupDeleteRows", itemUriText, repositoryId))
            {
                return SearchBoxModule.instance().LookupDeleteRows(itemUriText, repositoryId, seqIds, connection, transaction);
            }
        }
        #endregion
    }
}
