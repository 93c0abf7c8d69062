using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;

using Nornenia.API;
using SearchBoxCommon;
using HierarchyCommon;

namespace workplace.searchboxmodule
{
    /// <summary>
    /// Members of the search box module that its form, filter and lookup code calls; written from
    /// those callers.
    /// </summary>
    public partial class SearchBoxModule
    {
        /// <summary>Opening and closing bracket of the HTML element appended after a result caption (UpdateCaption).</summary>
        private const string OpeningElement = "<";
        private const string ClosingElement = ">";

        /// <summary>Oracle form of the LIKE test of one filter word against ROW_TEXT (LookupGetMasterLinkRows).</summary>
        private const string UPPER_SPACE = "UPPER(ROW_TEXT) LIKE '%' || UPPER";

        /// <summary>
        /// SQL text of the master/link lookup ({0} columns, {1} master table, {2} link table). The
        /// join between the two tables is not known and cannot be derived from the
        /// caller, so reading it fails.
        /// </summary>
        private static string LOOKUPMASTERROWS_LINKROWS
        {
            get { throw new NotSupportedException("SQL text LOOKUPMASTERROWS_LINKROWS of the master/link lookup is not available"); }
        }

        /// <summary>Link-value condition of the master/link lookup ({0} parameter); see LOOKUPMASTERROWS_LINKROWS.</summary>
        private static string LOOKUPMASTERROWS_LINKVALUE_CONDITION
        {
            get { throw new NotSupportedException("SQL text LOOKUPMASTERROWS_LINKVALUE_CONDITION of the master/link lookup is not available"); }
        }

        /// <summary>
        /// The services that filter repository fields by the user's field rights
        /// (GetRepositoryFields4User): those of the hierarchy module.
        /// </summary>
        private HierarchyModule.Services GetAccessControlModule()
        {
            return HierarchyModule.HierarchyModule.GetServices();
        }

        /// <summary>Same services as GetAccessControlModule, under the name GetJavaScriptValidationControls uses.</summary>
        private HierarchyModule.Services GetHierarchyModuleDBAccess()
        {
            return HierarchyModule.HierarchyModule.GetServices();
        }

        /// <summary>
        /// One ORDER BY item of the master/link lookup: the sort column (or <paramref name="defaultColumn"/>
        /// when the sort option names none) followed by its direction.
        /// </summary>
        private string ColumnInfo(SortOptions sortColumn, string defaultColumn)
        {
            string column = string.IsNullOrEmpty(sortColumn.ColumnName) ? defaultColumn : sortColumn.ColumnName;
            return column + " " + sortColumn.SQLSortDirection;
        }

        /// <summary>
        /// Replaces the text of a label element matched in the form HTML (for example
        /// <c>span id="lbl_KG_NAME"&gt;Old&lt;/span</c>) by the control's caption, keeping the element.
        /// </summary>
        private string Localize(string labelMarkup, string caption)
        {
            int start = labelMarkup.IndexOf('>');
            int end = labelMarkup.LastIndexOf('<');
            if (start < 0 || end <= start)
            {
                return labelMarkup;
            }
            return labelMarkup.Substring(0, start + 1) + HttpUtility.HtmlEncode(caption ?? string.Empty) + labelMarkup.Substring(end);
        }

        /// <summary>The caption token <c>captionOf_COLUMN</c> of a form template becomes the control's caption.</summary>
        private string ReplaceLocalizedCaption(string captionToken, string caption)
        {
            return HttpUtility.HtmlEncode(caption ?? string.Empty);
        }

        /// <summary>Fills the label placeholder <c>&lt;#label_COLUMN#&gt;</c> of a form template with the control's caption.</summary>
        private void ReplaceLabel(SearchFormControl3 sfc, StringBuilder html)
        {
            html.Replace("<#label_" + sfc.columnName + "#>", HttpUtility.HtmlEncode(sfc.caption ?? string.Empty));
        }

        /// <summary>The validation script of one input control (see GenerateValidationScriptForOneField).</summary>
        private string GetValidationControls(NorneniaUserId userId, SearchFormControl3 sfc, RepositoryField repositoryField, string controlID,
            StringCollection fieldsToValidate, bool forBackupKey, Hashtable localizedErrorMsgs)
        {
            return GenerateValidationScriptForOneField(userId, sfc, repositoryField, controlID, fieldsToValidate, forBackupKey, localizedErrorMsgs);
        }

        /// <summary>
        /// Finds the control of the parent lookup field: its control id (lookupField_COLUMN, as
        /// lookup controls are named), its column, whether it is required and its repository field id.
        /// Without such a control the outputs are empty, false and 0.
        /// </summary>
        private void GetParentLookupInfo(SearchForm form, int parentRepositoryFieldID, out string parentControlID, out string parentColumnName,
            out bool parentRequired, out int parentFieldID)
        {
            parentControlID = "";
            parentColumnName = "";
            parentRequired = false;
            parentFieldID = 0;
            foreach (SearchFormControl3 control in form.searchControls.searchFormControls)
            {
                if (control.repositoryFieldID == parentRepositoryFieldID)
                {
                    parentControlID = "lookupField_" + control.columnName;
                    parentColumnName = control.columnName;
                    parentRequired = control.necessary;
                    parentFieldID = control.repositoryFieldID;
                    return;
                }
            }
        }

        /// <summary>
        /// Comma-separated ids of the controls whose lookup depends on the given field, so that
        /// they are cleared when its value changes.
        /// </summary>
        private string GetDependentLookupControlIDs(SearchForm form, int repositoryFieldID, string idPrefix)
        {
            return string.Join(",", form.searchControls.searchFormControls.Cast<SearchFormControl3>()
                .Where(control => control.parentLookupRepositoryFieldID == repositoryFieldID && control.repositoryFieldID != repositoryFieldID)
                .Select(control => idPrefix + "_" + control.columnName));
        }

        /// <summary>Script that sets the listed input controls read-only once the page has loaded.</summary>
        private string getReadonlyFieldHandlingScript(StringCollection readonlyControlIDs)
        {
            if (readonlyControlIDs == null || readonlyControlIDs.Count == 0)
            {
                return string.Empty;
            }
            StringBuilder script = new StringBuilder("<script type=\"text/javascript\">");
            foreach (string id in readonlyControlIDs)
            {
                script.Append("(function(){var e=document.getElementById('").Append(HttpUtility.JavaScriptStringEncode(id))
                    .Append("');if(e){e.readOnly=true;e.className+=' readonly';}})();");
            }
            script.Append("</script>");
            return script.ToString();
        }

        /// <summary>
        /// Shared script that normalises phone numbers typed into inputs marked with the
        /// <c>phonenumber</c> class (digits, a leading + and single spaces only). The callers add it once per page.
        /// </summary>
        private string GetUnifyPhoneNumberScript()
        {
            return "<script type=\"text/javascript\">function unifyPhoneNumber(e){if(!e||!e.value)return;"
                + "var v=e.value.replace(/[^0-9+ ]/g,'').replace(/\\s+/g,' ').trim();e.value=v;}"
                + "</script>";
        }

        /// <summary>Shared script of the rendered form: reads a control's value by id (getValue) and marks a control as changed.</summary>
        private string GetJSScript()
        {
            return "<script type=\"text/javascript\">function getValue(id){var e=document.getElementById(id);return e?e.value:undefined;}"
                + "function markAsChanged(e){if(e){e.setAttribute('changed','true');}}</script>";
        }

        /// <summary>
        /// One part of a search form (GetHtmlForm builds the editable part and the read-only part):
        /// the form's HTML template with its controls filled in and the validation scripts added
        /// (GetJavaScriptValidationControls). The editable part renders input controls, the
        /// read-only part renders values. The localized error texts serve as language labels.
        /// </summary>
        private string GetForm(NorneniaUserId norneniaUserId, SearchForm searchForm, bool emptyForm, bool noEditable, Hashtable localizedErrorMsgs, bool moreDocs)
        {
            if (emptyForm || string.IsNullOrEmpty(searchForm.HtmlSearchForm))
            {
                return string.Empty;
            }
            return GetJavaScriptValidationControls(norneniaUserId, searchForm, !noEditable, false, localizedErrorMsgs, localizedErrorMsgs != null && localizedErrorMsgs.Count > 0);
        }

        /// <summary>
        /// The form of a repository built from its result format (GetFormHeaderHtml): the body is
        /// writable, the sub-entity part is read-only; with several documents at once (moreDocs)
        /// the columns are rendered in wildcard mode.
        /// </summary>
        private string GetHtmlForm(HierarchyModule.Services services, NorneniaUserId norneniaUserId, HierarchyCommon.Repository repository, ResultFormat3 resultFormat,
            bool emptyForm, bool subEntities, Hashtable hashImages, bool moreDocs)
        {
            return GetFormHeaderHtml(services, norneniaUserId, repository, resultFormat, subEntities, !subEntities, hashImages, moreDocs);
        }

        /// <summary>
        /// The list of values offered beside a column input of a repository form. The first
        /// commit does not say where the values of a column come from (the caller passes no
        /// source), so no list is added.
        /// </summary>
        private string CreateComboboxLOV(NorneniaUserId norneniaUserId, object valueSource, RepositoryField field, string controlName,
            StringCollection inputControlIDs, bool readOnly, Hashtable objectsInOriented)
        {
            return string.Empty;
        }
    }
}
