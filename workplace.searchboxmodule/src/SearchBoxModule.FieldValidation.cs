/*
 * Builds the search form's HTML and the client-side validation script for its fields.
 * LocalizeLabels uses a regex, chosen by control type, to find a control's label or span in
 * generated markup, and swaps in localized text when custom localization is on.
 * GenerateValidationScriptForOneField emits NameValidator.addValidationRule calls (a Range rule
 * for listed data types, then a NotEmpty rule if the field is required) and records each target id
 * in fieldsToValidate. EscapeJsLiteral guards values placed inside single-quoted script strings.
 * GetHtmlForm renders an editable and a non-editable form and stacks them in one table.
 */
using Nornenia.API;
using Nornenia.Common;

using System;
using System.Text;

using log4net;

using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using workplace.plugin;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System.Runtime.Serialization;
using System.Collections.Specialized;
using SearchBoxCommon;
using System.Collections;
using System.Text.RegularExpressions;
using System.Globalization;
using WPCommon;
using System.Web.UI;
using System.Web.UI.WebControls;
using HierarchyCommon;

namespace workplace.searchboxmodule
{
    public partial class SearchBoxModule : wpcommon.communication.IModuleProcessing, IModuleModel
    {
        /// <summary>
        /// Only the first regex match is used, but StringBuilder.Replace then swaps every
        /// occurrence of that exact text.
        /// </summary>
        private void LocalizeLabels(SearchFormControl3 control, StringBuilder innerHtml)
        {
            if (wpcommon.ConfigurationFileManager.CustomLocalization)
            {
                string localization = string.Empty;
                if (control.formControlType == FormControlType2.SingleLineText)
                {
                    // Since "." stops at "\n", the "\r\n" alternative lets the lazy match run
                    // across Windows line breaks up to the closing label.
                    localization = @"label for=""" + control.GUID.ToString() + @"(.| |" + "\r\n" + ")*?" + @"/label";
                }
                else if (control.formControlType == FormControlType2.Hierarchy)
                {
                    // A positive levelID adds a level segment, so levelID 3 gives
                    // lbl_HIERARCHIE_3_, and levelID 0 gives lbl_HIERARCHIE_.
                    localization = @"span id=""lbl_HIERARCHIE_" + (control.levelID > 0 ? control.levelID.ToString() + @"_" : "") + @"(.|\n)*?/span";
                }
                else
                {
                    // For example, levelID 0 and column NAME give a pattern starting span
                    // id="lbl_KG_NAME.
                    localization = @"span id=""lbl_KG_" + (control.levelID > 0 ? control.levelID.ToString() + @"_" : "") + control.columnName + @"(.| |" + "\r\n" + ")*?" + @"/span";
                }
                Regex regex = new Regex(localization);
                Match match = regex.Match(innerHtml.ToString());
                if (match.Success)
                {
                    innerHtml.Replace(match.Value, Localize(match.Value, control.caption));
                }
            }
        }

        private string GenerateValidationScriptForOneField(NorneniaUserId norneniaUserId, SearchFormControl3 control, RepositoryField field, string targetId, StringCollection fieldsToValidate, bool forBackupKey, Hashtable localizedErrorMsgs)
        {
            // Convenience overload that always applies the required-field check.
            return GenerateValidationScriptForOneField(norneniaUserId, control, field, targetId, fieldsToValidate, forBackupKey, localizedErrorMsgs, true);
        }

        private string GenerateValidationScriptForOneField(NorneniaUserId norneniaUserId, SearchFormControl3 control, RepositoryField field, string targetId, StringCollection fieldsToValidate, bool forBackupKey, Hashtable localizedErrorMsgs, bool useNecessary)
        {
            string validationScriptForOneField = "";
            if (field.DataType == FieldType.Int || field.DataType == FieldType.String || field.DataType == FieldType.NumericInt || 
                field.DataType == FieldType.NumericFloat || field.DataType == FieldType.CheckBox || field.DataType == FieldType.RadioOption || 
                field.DataType == FieldType.CheckBoxList || field.DataType == FieldType.RadioList || field.DataType == FieldType.DropDown ||
                field.DataType == FieldType.DateTime)
            {
                string rangeMessage = "";
                // Both bounds default to DataPrecision nines, so a precision of 5 gives "99999"
                // for min and max alike.
                string min = "" + "".PadLeft(field.DataPrecision, '9');
                string max = "".PadLeft(field.DataPrecision, '9');
                string decimalSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                string scale = "1";
                string precision = "1";

                // With no control, or both bounds blank, the message is the EMPTY_STRING entry
                // while the nine-digit defaults still go to the script.
                if (control == null || ((control.min == null || control.min.Trim() == "") && (control.max == null || control.max.Trim() == "")))
                {
                    rangeMessage = localizedErrorMsgs["EMPTY_STRING"].ToString();
                }
                else
                {
                    // A bound replaces its default only when it is non-blank after trimming;
                    // whitespace-only bounds keep the default.
                    if (control.min != null )
					{
						if (control.min.Trim() != "")
						{
							min = control.min;
						}
					}
					if (control.max != null )
					{
                        if(control.max.Trim() != "")
						{
							max = control.max;
						}
					}
                    // The localized range text takes min as {0} and max as {1}.
                    rangeMessage = string.Format(localizedErrorMsgs["NORNENIA_JS_VALIDATE_RANGE"].ToString(), min, max);
                }

                string exceptioninfo = "";
                string exceptioninfoDateTime = "";
                if (field.DataType == FieldType.Int || field.DataType == FieldType.String || field.DataType == FieldType.NumericInt ||
                    field.DataType == FieldType.CheckBox || field.DataType == FieldType.RadioOption || field.DataType == FieldType.CheckBoxList ||
                    field.DataType == FieldType.RadioList || field.DataType == FieldType.DropDown)
                {
                    exceptioninfo = "";
                }
                else if (field.DataType == FieldType.NumericFloat)
                {
                    // Only NumericFloat passes the field's own precision and scale; every other
                    // type sends 1 and 1.
                    exceptioninfo = " characters";
                    precision = field.DataPrecision.ToString();
                    scale = field.Scale.ToString();
                }
                else if (field.DataType == FieldType.DateTime)
                {
                    // Dates span the whole DateTime range in the current culture's short date
                    // format, and the generic range message is replaced by the invalid-date text.
                    exceptioninfo = "";
                    rangeMessage = localizedErrorMsgs["NORNENIA_INVALID_DATE"].ToString();
                    DateTime minDT = DateTime.MinValue;
                    min = minDT.Date.ToShortDateString();
                    minDT = DateTime.MaxValue;
                    max = minDT.Date.ToShortDateString();

                    // The separator argument is reused to carry the date separator instead of the
                    // decimal separator.
                    decimalSep = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
                    exceptioninfoDateTime = "rrrr" + CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + ": ";
                }
                string uiId = "";
                if (control != null)
                {
                    // For example, levelID 2 and column TITLE give kg_2_TITLE; without a control
                    // the id stays empty.
                    uiId = string.Format(@"kg_{0}_{1}", control.levelID, field.ColumnName);
                }
                // Argument order is target id twice, ui id, message, extra info, separator, max
                // before min, unquoted precision and scale, date pattern, message again.
                validationScriptForOneField = @"NameValidator.addValidationRule(ValidatorFunctions.Range, '" + targetId + "','" + targetId + "', '" + uiId + "', '" + EscapeJsLiteral(rangeMessage) + "', '" + exceptioninfo + "', '" + EscapeJsLiteral(decimalSep) + "', '" + EscapeJsLiteral(max) + "', '" + EscapeJsLiteral(min) + "', " + precision + ", " + scale + ", '" +
                    EscapeJsLiteral(exceptioninfoDateTime) + "', '" + EscapeJsLiteral(rangeMessage) + @"');";

                // A field that also gets the NotEmpty rule is added a second time, since
                // StringCollection keeps duplicates.
                fieldsToValidate.Add("" + targetId);
            }

            if (useNecessary)
            {
                // Required when the control says so, or when the field is non-nullable and the
                // script is not for a backup key; this runs even for types that got no Range rule.
                if ((control != null && control.necessary) || (!field.Nullable && !forBackupKey))
                {
                    // The same localized text fills both message arguments of the NotEmpty rule.
                    string registerFunctionName = localizedErrorMsgs["NORNENIA_JS_IS_NECESSARY"].ToString();
                    validationScriptForOneField = validationScriptForOneField + @"NameValidator.addValidationRule(ValidatorFunctions.NotEmpty, '" + targetId + "','" + targetId + "', '" + EscapeJsLiteral(registerFunctionName) + "', '" + EscapeJsLiteral(registerFunctionName) + "');";
                    int added = fieldsToValidate.Add("" + targetId);
                }
            }
            return validationScriptForOneField;
        }

        private static string EscapeJsLiteral(string value)
        {
            // Backslashes are doubled first so the backslashes added before quotes are not doubled
            // again; O'Neil becomes O\'Neil.
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public string GetHtmlForm(NorneniaUserId norneniaUserId, SearchForm searchForm, bool emptyForm, Hashtable localizedErrorMsgs)
        {
            // Defaults moreDocs to false.
            return GetHtmlForm(norneniaUserId, searchForm, emptyForm, localizedErrorMsgs, false);
        }

        public string GetHtmlForm(NorneniaUserId norneniaUserId, SearchForm searchForm, bool emptyForm, Hashtable localizedErrorMsgs, bool moreDocs)
        {
            try
            {
                // Only the non-editable form receives moreDocs; the editable one always gets
                // false.
                string formEditable = GetForm(norneniaUserId, searchForm, emptyForm, false, localizedErrorMsgs, false);
                string formNoEditable = GetForm(norneniaUserId, searchForm, emptyForm, true, localizedErrorMsgs, moreDocs);

                string htmlForm = @"<table width=""100%"" border=""0"" cellspacing=""0"" cellpadding=""0""><tbody><tr><td style=""vertical-align: middle; text-align: center; width: 100%;"">" + formEditable + @"</td></tr><tr><td style=""height:100%; vertical-align: middle; text-align: center; width: 100%;"">" + formNoEditable + "</td></tr></tbody></table>";
                return htmlForm;
            }
            catch (Exception e)
            {
                wpcommon.Logger.Log.Error("ST_LOC_SEARCH_HTML_FORM_CATCH", e);
                // Callers see a GetHtmlFormException carrying the form ID; the original exception
                // reaches only the log.
                throw new GetHtmlFormException(this, new object[] { searchForm.ID });
            }
        }
    }
}
