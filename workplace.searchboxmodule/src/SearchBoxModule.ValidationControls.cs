/*
 * Turns a search form's HTML template into finished markup by replacing each column's placeholder
 * tag with generated inputs and script, then appends the supporting scripts. The user's read and
 * update rights per column are fetched once, then each textbox, lookup or combobox control is
 * visited in turn. When deleteFileMode is true, each control is rendered as an input with value
 * tokens, a disabled state, validators, required markers, reset links and, for lookups, a hidden
 * key field and dialog button. Otherwise a read-only span or nothing is written. Two collections
 * filled inside the loop feed the range-validator and read-only scripts appended after it, so
 * those appends must stay after the loop.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Web;

using Nornenia;
using Nornenia.API;
using Nornenia.Common;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms;
using Nornenia.Security;
using HierarchyCommon;
using HierarchyModule;
using SearchBoxCommon;
using wpcommon;

using wpcommon.communication;

using workplace.plugin;

namespace workplace.searchboxmodule
{
    public partial class SearchBoxModule : IModuleProcessing, IModuleModel
    {
        /// <summary>
        /// Returns the template with all handled placeholders replaced. updateMode picks where
        /// input values come from, and _languageLabelsAdded turns on change tracking (markers,
        /// onchange handlers and reset links) for Edit forms.
        /// </summary>
        private string GetJavaScriptValidationControls(NorneniaUserId _userId, SearchForm _searchForm, bool updateMode, bool deleteFileMode, Hashtable _languageLabels, bool _languageLabelsAdded)
        {
            string retval = "";
            StringBuilder _sb = new StringBuilder(_searchForm.HtmlSearchForm);
            Nornenia.DB.DBAccess.FieldType dataType;
            string listID;

            HierarchyModule.Services hierarchyModuleService = HierarchyModule.HierarchyModule.GetServices();

            // Resources are looked up by the type's namespace plus ".LookupItems" in this
            // assembly. Only the "ResetValue" text for reset links is read from it.
            ResourceManager rm = new ResourceManager(GetType().Namespace + "." + "LookupItems", Assembly.GetAssembly(GetType()));

            HierarchyCommon.Repository _repository = hierarchyModuleService.GetRepository(_searchForm.RepositoryID, false);

            // These two lists are the columns this user may read and may update. Each control
            // below is matched against them by column name.
            RepositoryFieldList ReadAbleFields = GetHierarchyModuleDBAccess().GetRepositoryFields4User(_repository.repositoryID, _userId, ReposistoryFieldAcl.Read);
            RepositoryFieldList UpdateAbleFields = GetHierarchyModuleDBAccess().GetRepositoryFields4User(_repository.repositoryID, _userId, ReposistoryFieldAcl.Update);

            // ColDatePostback is handed to GetValidationControls, which may add to it, and is read
            // after the loop by GetRangeValidatorScript. ColReadonly collects "inputField_" ids of
            // protected document columns for the read-only handling script.
            StringCollection ColDatePostback = new StringCollection();
            StringCollection ColReadonly = new StringCollection();

            foreach (SearchFormControl3 sfControl in _searchForm.searchControls.searchFormControls)
            {
                SearchFormControl3 sfc = sfControl;

                // Membership is a linear scan with case-sensitive ==, so a column counts as
                // readable or updatable only if its name matches exactly.
                bool columnIsReadAble = ReadAbleFields.FirstOrDefault(x => x.columnName == sfc.columnName) != null;
                bool columnIsUpdateAble = UpdateAbleFields.FirstOrDefault(x => x.columnName == sfc.columnName) != null;

                // Any other control type is skipped here, and its placeholders stay in the output
                // untouched.
                if (sfc.formControlType != FormControlType2.Textbox && sfc.formControlType != FormControlType2.Lookup
                    && sfc.formControlType != FormControlType2.Combobox)
                {
                    continue;
                }

                string _placeHolder = "";
                string placeHolderTag = "";
                // In this branch the column's repository field and data type are looked up by
                // column name, and the per-control locals are reset for each control.
                if (deleteFileMode)
                {
                    RepositoryField repositoryField = _repository.repositoryFieldList[sfc.columnName];
                    dataType = repositoryField.DataType;
                    string disabledAttr = "";
                    bool disabled = false;
                    string controlID = "";
                    string _searchFormControl = "";
                    string idPrefix = "";
                    listID = "";
                    string parentControlID;
                    string parentColumnName;
                    string lookupControlID;
                    string valueString;
                    string keyValueString;
                    string lookupFieldID;

                    switch (sfc.formControlType)
                    {
                        case FormControlType2.Textbox:
                            {
                                // The placeholder prefix and the id prefix can differ. Example: a
                                // Date column "Created" keeps tag "<#inputField_Created#>" but
                                // gets control id "dateInterActionField_Inputmask_Created" and a
                                // picker container "listID_Created".
                                _placeHolder = "inputField";
                                if (dataType == Nornenia.DB.DBAccess.FieldType.Date || dataType == Nornenia.DB.DBAccess.FieldType.Datetime)
                                {
                                    idPrefix = "dateInterActionField_Inputmask";
                                    listID = "listID_" + sfc.columnName;
                                }
                                else
                                {
                                    idPrefix = "inputField";
                                }
                                break;
                            }
                        case FormControlType2.Lookup:
                        case FormControlType2.Combobox:
                            {
                                _placeHolder = "lookupField";
                                idPrefix = "lookupField";
                                break;
                            }
                    }

                    // ReplaceLabel runs on the same builder before this control's placeholder is
                    // substituted.
                    ReplaceLabel(sfc, _sb);
                    placeHolderTag = "<#" + _placeHolder + "_" + sfc.columnName + "#>";
                    parentControlID = "";
                    parentColumnName = "";
                    lookupControlID = "";
                    valueString = "";
                    keyValueString = "";
                    lookupFieldID = "";

                    // For Dokument, File, FileInfo and Smail repositories, columns listed in
                    // _readOnlyDocColumns get no input. Their placeholder is replaced with an
                    // empty string and their id is queued for the read-only script.
                    if ((_repository.repositoryObjectType == RepositoryObjectType.Dokument ||
                        _repository.repositoryObjectType == RepositoryObjectType.File ||
                        _repository.repositoryObjectType == RepositoryObjectType.FileInfo ||
                        _repository.repositoryObjectType == RepositoryObjectType.Smail) &&
                        _readOnlyDocColumns.Contains(sfc.columnName))
                    {
                        ColReadonly.Add("inputField_" + sfc.columnName);
                        _searchFormControl = "";
                    }
                    else
                    {
                        // Without an integrity trigger, the first primary key column counts as not
                        // updatable unless EnableEditingPK is set. This suppresses its change
                        // marker. The check at 137 disables the key input in either case.
                        if (!_repository.existIntegrityTrigger)
                        {
                            if (string.Equals(((AbstractRepositoryField)_repository.FirstPrimaryKey).ColumnName, sfc.columnName, StringComparison.InvariantCultureIgnoreCase) && !_searchForm.EnableEditingPK)
                            {
                                columnIsUpdateAble = false;
                            }
                        }

                        // A disabled control gets the disabled attribute, loses its onchange,
                        // reset link and date picker, and gets no lookup button.
                        if (!columnIsUpdateAble || sfc.readOnly ||
                            (columnIsUpdateAble && !_searchForm.EnableEditingPK && string.Equals(((AbstractRepositoryField)_repository.FirstPrimaryKey).ColumnName, sfc.columnName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            disabled = true;
                            disabledAttr = " disabled=\"disabled\"";
                        }

                        // Outside update mode, readable columns get "<#col#>" and "<#col_key#>"
                        // tokens in place of values. In update mode the configured default is used
                        // unless it is the literal "NULL". Otherwise the value stays empty.
                        if (!updateMode && columnIsReadAble)
                        {
                            valueString = "<#" + sfc.columnName + "#>";
                            keyValueString = "<#" + sfc.columnName + "_key#>";
                        }
                        else if (updateMode)
                        {
                            if (sfc.defaultValue != "NULL")
                            {
                                valueString = sfc.defaultValue;
                                keyValueString = "<#" + sfc.columnName + "_key#>";
                            }
                        }

                        string changeMarker = string.Empty;
                        // The "<#col_changed#>" token is written into the input tag only when
                        // labels are enabled and the column is updatable.
                        if (_languageLabelsAdded && columnIsUpdateAble)
                        {
                            changeMarker = "<#" + sfc.columnName + "_changed#>";
                        }

                        if (dataType == Nornenia.DB.DBAccess.FieldType.Date || dataType == Nornenia.DB.DBAccess.FieldType.Datetime)
                        {
                            controlID = idPrefix + "_" + sfc.columnName;
                            string onChangeAttr = "";
                            // The picker receives the current culture's short date pattern and
                            // language code, e.g. "M/d/yyyy" and "en" under en-US.
                            string datePickerScript = "initDatePicker('" + controlID + "', '" + CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + "','" + CultureInfo.CurrentCulture.TwoLetterISOLanguageName + "');";
                            // On tracked Edit forms the input marks itself changed, and the picker
                            // starts only if isChangeTracked returns true for this id.
                            if (_searchForm.FormType == FormType2.Edit && _languageLabelsAdded && !disabled)
                            {
                                onChangeAttr = " onchange=\"markAsChanged(this);\"";
                                datePickerScript = "if (isChangeTracked('" + controlID + "')) { " + datePickerScript + " }";
                            }

                            _searchFormControl = "<input type=\"text\" class=\"inputField_ctl\" id=\"" + controlID + "\" name=\"" + controlID + "\" value=\"" + valueString + "\"" + disabledAttr + " " + onChangeAttr + " " + changeMarker + " />";
                            // The container div and picker script are added only for enabled
                            // inputs.
                            if (!disabled)
                            {
                                _searchFormControl = _searchFormControl + "<div id=\"" + listID + "\"></div><script type=\"text/javascript\">" + datePickerScript + "</script>";
                            }
                        }
                        else
                        {
                            string numericAttr = "";
                            controlID = idPrefix + "_" + sfc.columnName;
                            // The lookup control id matches the visible input id. The hidden key
                            // field and the dialog script use this id plus "_key".
                            lookupControlID = controlID;

                            string comboAttr = "";
                            // Only enabled comboboxes are flagged for free text. Plain lookups and
                            // disabled comboboxes are not.
                            if (sfc.formControlType == FormControlType2.Combobox && !disabled)
                            {
                                comboAttr = " data-free-text=\"true\"";
                            }

                            string upperCaseAttr = "";
                            if (sfc.toUpperCase)
                            {
                                upperCaseAttr = " style=\"text-transform:uppercase;\"";
                            }

                            // Every integer and floating or fixed point type listed here marks the
                            // input data-numeric. Money is not in this list.
                            if (repositoryField != null)
                            {
                                if (repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.Double ||
                                    repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.Decimal ||
                                    repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.Integer ||
                                    repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.Long ||
                                    repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.SmallInt ||
                                    repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.TinyInt ||
                                    repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.Float ||
                                    repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.Real ||
                                    repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.Numeric)
                                {
                                    numericAttr = " data-numeric=\"true\"";
                                }
                            }

                            string maxLengthAttr = "";
                            // Money and Decimal allow one extra character, e.g. maxLength 10
                            // becomes maxlength=11. Other types use maxLength as is.
                            if (repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.Money || repositoryField.DataType == Nornenia.DB.DBAccess.FieldType.Decimal)
                            {
                                maxLengthAttr = " maxlength=" + (sfc.maxLength + 1).ToString();
                            }
                            else
                            {
                                maxLengthAttr = " maxlength=" + sfc.maxLength.ToString();
                            }

                            string onChangeAttr = "";
                            if (_searchForm.FormType == FormType2.Edit && _languageLabelsAdded && !disabled)
                            {
                                onChangeAttr = " onchange=\"markAsChanged(this);\"";
                            }

                            _searchFormControl = "<input type=\"text\" class=\"inputField_ctl\" id=\"" + controlID + "\" name=\"" + controlID + "\" value=\"" + valueString + "\"" + disabledAttr + " " + comboAttr + " " + numericAttr + " " + upperCaseAttr + " " + maxLengthAttr + " " + onChangeAttr + " " + changeMarker + " />";
                        }

                        // Validator markup is appended unless the repository is Dokument, File or
                        // FileInfo and the column is protected. Smail is not in this list. The
                        // call may add the control id to ColDatePostback.
                        if ((_repository.repositoryObjectType != RepositoryObjectType.Dokument &&
                            _repository.repositoryObjectType != RepositoryObjectType.File &&
                            _repository.repositoryObjectType != RepositoryObjectType.FileInfo) ||
                            !_readOnlyDocColumns.Contains(((AbstractRepositoryField)repositoryField).ColumnName))
                        {
                            _searchFormControl += GetValidationControls(_userId, sfc, repositoryField, controlID, ColDatePostback, false, _languageLabels);
                        }

                        // Textboxes get their required marker right after the input. Lookups and
                        // comboboxes get theirs after the lookup button at 334.
                        if (sfc.formControlType != FormControlType2.Lookup && sfc.formControlType != FormControlType2.Combobox)
                        {
                            // A control is marked required if the form control is flagged
                            // necessary or the repository column is not nullable.
                            if ((sfc != null && sfc.necessary) || !repositoryField.Nullable)
                            {
                                _searchFormControl += "<span class=\"required-marker\">*</span>";
                            }
                        }

                        // For lookups and comboboxes no reset link is added here. Instead
                        // lookupFieldID is set, which the button guard at 330 and the reset link
                        // at 341 depend on.
                        if (sfc.formControlType != FormControlType2.Lookup && sfc.formControlType != FormControlType2.Combobox)
                        {
                            if (_searchForm.FormType == FormType2.Edit && _languageLabelsAdded && !disabled)
                            {
                                _searchFormControl = _searchFormControl + "<a class=\"reset-link\" data-target=\"" + controlID + "\" href=\"javascript:resetValue('" + controlID + "');\">" + rm.GetString("ResetValue") + "</a>";
                            }
                        }
                        else
                        {
                            lookupFieldID = controlID;
                        }
                    }

                    // If the template has no such tag, this Replace changes nothing.
                    _sb.Replace(placeHolderTag, _searchFormControl);

                    // Enabled lookups and comboboxes fill a second tag,
                    // "<#lookupField_lookup_col#>", with the hidden key and dialog button.
                    // Disabled controls have that tag removed at 350.
                    if (!disabled)
                    {
                        if (sfc.formControlType == FormControlType2.Lookup || sfc.formControlType == FormControlType2.Combobox)
                        {
                            placeHolderTag = "<#" + _placeHolder + "_lookup_" + sfc.columnName + "#>";
                            if ((_repository.repositoryObjectType == RepositoryObjectType.Dokument ||
                                _repository.repositoryObjectType == RepositoryObjectType.File ||
                                _repository.repositoryObjectType == RepositoryObjectType.FileInfo ||
                                _repository.repositoryObjectType == RepositoryObjectType.Smail) &&
                                _readOnlyDocColumns.Contains(sfc.columnName))
                            {
                                _searchFormControl = "";
                            }
                            else
                            {
                                bool parentRequired = false;
                                int parentRepositoryFieldID = 0;
                                // GetParentLookupInfo is called only when a parent field is set.
                                // Otherwise parentControlID stays empty, parentRequired false and
                                // parentRepositoryFieldID 0.
                                if (sfc.parentLookupRepositoryFieldID != 0)
                                {
                                    GetParentLookupInfo(_searchForm, sfc.parentLookupRepositoryFieldID, out parentControlID, out parentColumnName, out parentRequired, out parentRepositoryFieldID);
                                }

                                // These are the ids of lookups that depend on this field, built
                                // with the same id prefix. They are passed to the dialog as one
                                // string.
                                string dependentControlIDs = GetDependentLookupControlIDs(_searchForm, sfc.repositoryFieldID, idPrefix);
                                string lookupScript = "";
                                string lookupFunction = "";
                                string parentParams = "";
                                string parentRequiredParam = "";
                                if (parentRequired)
                                {
                                    parentRequiredParam = ", true";
                                }

                                // The function name and its argument text are joined directly into
                                // the script. With no parent this yields "openLookup(undefined,
                                // undefined".
                                if (sfc.parentLookupRepositoryFieldID == 0)
                                {
                                    lookupFunction = "openLookup";
                                    parentParams = "(undefined, undefined";
                                }
                                else
                                {
                                    lookupFunction = "openDependentLookup";
                                    parentParams = "(', '" + parentControlID + "', '" + parentColumnName + "', getValue('" + parentControlID + parentRequiredParam + ")";
                                }

                                // The caption is HTML-encoded, then each "&#39;" gets a backslash
                                // so the quote cannot end the single-quoted JavaScript string.
                                // Example: "O'Neil" becomes "O&#39;Neil", then "O\&#39;Neil".
                                string caption = "";
                                if (!string.IsNullOrEmpty(sfc.caption))
                                {
                                    caption = sfc.caption;
                                    if (HttpContext.Current != null)
                                    {
                                        caption = HttpContext.Current.Server.HtmlEncode(caption);
                                    }
                                    else
                                    {
                                        caption = HttpUtility.HtmlEncode(caption);
                                    }
                                    caption = caption.Replace("&#39;", "\\&#39;");
                                }

                                // A null header text becomes empty. It gets the same quote
                                // escaping as the caption.
                                string headerText = sfc.lookupHeaderText == null ? "" : HttpUtility.HtmlEncode(sfc.lookupHeaderText);
                                headerText = headerText.Replace("&#39;", "\\&#39;");

                                // Argument order: lookup repository id, key field id, visible
                                // field id, caption, header, dependent ids, the function and its
                                // parent arguments, parent field id, the parent-required flag and
                                // the internal repository id.
                                lookupScript = "openLookupDialog(" + sfc.lookupRepositoryID.ToString() + ", '" + lookupControlID + "_key', '" + lookupControlID + "', '" + caption + "','" + headerText + "', '" + dependentControlIDs + "', " + lookupFunction + parentParams + ", " + parentRepositoryFieldID.ToString() + ", " + (parentRequired ? "true" : "false") + ", '" + sfc.lookupRepositoryInternalID + "');";
                                // The hidden key input carries "<#col_key#>" or nothing, following
                                // the value rules at 144.
                                _searchFormControl = "<input type=\"hidden\" id=\"" + lookupControlID + "_key\" name=\"" + lookupControlID + "_key\" value=\"" + keyValueString + "\" />";
                                // On tracked Edit forms the dialog opens only when isChangeTracked
                                // returns true for the visible field.
                                if (_searchForm.FormType == FormType2.Edit && _languageLabelsAdded && !disabled)
                                {
                                    lookupScript = "if (isChangeTracked('" + lookupFieldID + "')) { " + lookupScript + " }";
                                }

                                _searchFormControl = _searchFormControl + "<button type=\"button\" class=\"lookup-button\" onclick=\"" + lookupScript + "\">...</button>";
                                if ((sfc != null && sfc.necessary) || !repositoryField.Nullable)
                                {
                                    _searchFormControl += "<span class=\"required-marker\">*</span>";
                                }

                                if (_searchForm.FormType == FormType2.Edit && _languageLabelsAdded && !disabled)
                                {
                                    _searchFormControl = _searchFormControl + "<a class=\"reset-link\" data-target=\"" + lookupFieldID + "\" href=\"javascript:resetValue('" + lookupFieldID + "');\">" + rm.GetString("ResetValue") + "</a>";
                                }
                            }

                            // Placeholder here is the lookup tag from 269, not the main tag
                            // replaced at 263.
                            _sb.Replace(placeHolderTag, _searchFormControl);
                        }
                    }
                    else
                    {
                        _sb.Replace("<#lookupField_lookup_" + sfc.columnName + "#>", "");
                    }
                }
                else
                {
                    // When deleteFileMode is false, readable columns show their value token inside
                    // a span, unreadable ones show nothing, and no inputs or scripts are produced.
                    string pattern = string.Empty;
                    Regex regex = null;
                    Match match = null;

                    if (sfc.formControlType == FormControlType2.Textbox)
                    {
                        if (columnIsReadAble)
                        {
                            _sb.Replace("<#inputField_" + sfc.columnName + "#>", "<span class=\"readonly-value\"><#" + sfc.columnName + "#></span>");
                        }
                        else
                        {
                            _sb.Replace("<#inputField_" + sfc.columnName + "#>", "");
                        }

                        // With custom localization, only the first "captionOf_col" match is looked
                        // up. \b stops column "Name" from matching inside "captionOf_Name2".
                        // StringBuilder.Replace then swaps every occurrence of that matched text
                        // for the localized caption.
                        if (wpcommon.ConfigurationFileManager.CustomLocalization)
                        {
                            pattern = "captionOf_" + sfc.columnName + "\\b";
                            regex = new Regex(pattern);
                            match = regex.Match(_sb.ToString());
                            if (match.Success)
                            {
                                _sb.Replace(match.Value, ReplaceLocalizedCaption(match.Value, sfc.caption));
                            }
                        }

                        // Any "captionOf_col" token still left is removed. Rebuilding the builder
                        // here is why _sb must not be cached elsewhere.
                        _sb = new StringBuilder(Regex.Replace(_sb.ToString(), "captionOf_" + sfc.columnName + "\\b", ""));
                    }
                    else if (sfc.formControlType == FormControlType2.Lookup || sfc.formControlType == FormControlType2.Combobox)
                    {
                        if (columnIsReadAble)
                        {
                            _sb.Replace("<#lookupField_" + sfc.columnName + "#>", "<span class=\"readonly-value\"><#" + sfc.columnName + "#></span>");
                        }
                        else
                        {
                            _sb.Replace("<#lookupField_" + sfc.columnName + "#>", "");
                        }

                        // Read-only lookups never get a button, so their lookup tag is cleared.
                        _sb.Replace("<#lookupField_lookup_" + sfc.columnName + "#>", "");

                        if (wpcommon.ConfigurationFileManager.CustomLocalization)
                        {
                            pattern = "captionOf_" + sfc.columnName + "\\b";
                            regex = new Regex(pattern);
                            match = regex.Match(_sb.ToString());
                            if (match.Success)
                            {
                                _sb.Replace(match.Value, ReplaceLocalizedCaption(match.Value, sfc.caption));
                            }
                        }

                        _sb = new StringBuilder(Regex.Replace(_sb.ToString(), "captionOf_" + sfc.columnName + "\\b", ""));
                    }
                }
            }

            // This runs after the loop because ColDatePostback is complete only once every control
            // has been processed.
            _sb.Append(GetRangeValidatorScript(ColDatePostback));

            // Gives the ids collected at 124 to the read-only handling script.
            _sb.Append(getReadonlyFieldHandlingScript(ColReadonly));

            // The phone-number script is appended only if its exact text is not already in the
            // output, so it appears at most once.
            string unifyPhoneNumbers = GetUnifyPhoneNumberScript();
            if (!_sb.ToString().Contains(unifyPhoneNumbers))
                _sb.Append(unifyPhoneNumbers);

            // The result includes every substitution plus the appended scripts.
            retval = _sb.ToString();
            return retval;
        }
    }
}
