/*
 * Builds the HTML header of a repository search or edit form as a table, plus trailing scripts.
 * Each result column the user may read (or any column, for object type 7) gets a caption cell. In
 * write mode it also gets an input control, and in other modes a placeholder span that client
 * script fills with data. Read and update rights come from the access control module, field types
 * from the repository field list, and layout from the result format. One StringCollection is
 * passed to every CreateComboboxLOV call and then read by GetRangeValidatorScript. The remaining
 * public methods forward search-form storage calls to _dataaccess.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.XPath;
using workplace.AccessControlCommon;
using HierarchyCommon;
using log4net;
using Nornenia.API;
using Nornenia.DB;
using Nornenia.Security;
using SearchBoxCommon;
using workplace.plugin;
using wpcommon.communication;
using FieldType = Nornenia.DB.DBAccess.FieldType;

namespace workplace.searchboxmodule
{
    public partial class SearchBoxModule : IModuleProcessing, IModuleModel
	{
		/// <summary>
		/// Object types named by their numeric value: types 3, 4, 5 and 10 get the read-only
		/// document column checks below, and type 7 bypasses field read rights and is treated as
		/// all text.
		/// </summary>
		private const RepositoryObjectType DocumentObjectType3 = (RepositoryObjectType)3;
		private const RepositoryObjectType DocumentObjectType4 = (RepositoryObjectType)4;
		private const RepositoryObjectType DocumentObjectType5 = (RepositoryObjectType)5;
		private const RepositoryObjectType ViewObjectType7 = (RepositoryObjectType)7;
		private const RepositoryObjectType DocumentObjectType10 = (RepositoryObjectType)10;

		/// <summary>
		/// Field type groups used in rendering: 7 and 8 produce date inputs, the numeric group is
		/// right-aligned by default, and 13 to 16 get a plain input without readonly or wildcard
		/// attributes.
		/// </summary>
		private const FieldType NumericFieldType0 = (FieldType)0;
		private const FieldType NumericFieldType1 = (FieldType)1;
		private const FieldType NumericFieldType2 = (FieldType)2;
		private const FieldType NumericFieldType3 = (FieldType)3;
		private const FieldType TextFieldType4 = (FieldType)4;
		private const FieldType DateFieldType7 = (FieldType)7;
		private const FieldType DateFieldType8 = (FieldType)8;
		private const FieldType NumericFieldType10 = (FieldType)10;
		private const FieldType FreeNumericFieldType13 = (FieldType)13;
		private const FieldType FreeNumericFieldType14 = (FieldType)14;
		private const FieldType FreeNumericFieldType15 = (FieldType)15;
		private const FieldType FreeNumericFieldType16 = (FieldType)16;

		/// <summary>
		/// Column types for the non-write cells; type 0 is handled separately as a bare span.
		/// </summary>
		private const ColumnType2 LinkColumnType = (ColumnType2)1;
		private const ColumnType2 ThumbLinkColumnType = (ColumnType2)2;
		private const ColumnType2 ThumbnailLinkColumnType = (ColumnType2)3;

		/// <summary>
		/// Returns the table HTML, then the range validator script, then the JS script unless the
		/// markup already contains it; columns that fail the checks below add nothing.
		/// </summary>
		private string GetFormHeaderHtml(HierarchyModule.Services hierarchyModule, NorneniaUserId norneniaUserId, Repository appModule, ResultFormat3 resultFormat, bool readOnlyDocMode, bool write, Hashtable objectsInOriented, bool setWildCardMode)
		{
			// Looks up the EditorColumns resources of this type's namespace; here only the UNDO
			// label is read from it.
			ResourceManager resourceManager = new ResourceManager(this.GetType().Namespace + ".EditorColumns",
				Assembly.GetAssembly(this.GetType()));
			StringCollection stringCollection = new StringCollection();
			string str = "<table><tr>";
			string str1 = "";
			// The read list decides whether a column is shown, and the update list decides whether
			// its input is editable.
			RepositoryFieldList repositoryFieldList = this.GetAccessControlModule().GetRepositoryFields4User(appModule.repositoryID, norneniaUserId, ReposistoryFieldAcl.Read);
			RepositoryFieldList repositoryFieldList1 = this.GetAccessControlModule().GetRepositoryFields4User(appModule.repositoryID, norneniaUserId, ReposistoryFieldAcl.Update);
			foreach (ItemColumn3 itemColumn3 in resultFormat.ItemColumns)
            {
                bool flag;
                // In write mode, document object types skip columns listed in _readOnlyDocColumns;
                // the lookup upper-cases DataField, so the list must hold upper-case names to
                // match.
                if ((appModule.repositoryObjectType == DocumentObjectType3 || appModule.repositoryObjectType == DocumentObjectType4 || appModule.repositoryObjectType == DocumentObjectType5 || appModule.repositoryObjectType == DocumentObjectType10) && this._readOnlyDocColumns.Contains(itemColumn3.DataField.ToUpper()) && write)
				{
					flag = false;
				}
				else
				{
					flag = true;
				}
				if (flag)
				{
                    bool flag1 = repositoryFieldList.FirstOrDefault<RepositoryField>((RepositoryField rf) => rf.ColumnName.Equals(itemColumn3.DataField, StringComparison.OrdinalIgnoreCase)) != null;
					if (flag1 || appModule.repositoryObjectType == ViewObjectType7)
					{
						bool flag2 = repositoryFieldList1.FirstOrDefault<RepositoryField>((RepositoryField rf) => rf.ColumnName.Equals(itemColumn3.DataField, StringComparison.OrdinalIgnoreCase)) != null;
						string empty = "";
						// A non-default alignment adds the enum name lower-cased as an align
						// attribute, and a width adds a width attribute; both are kept in the same
						// attribute string.
						if (itemColumn3.Align != 0)
						{
							empty = string.Concat(empty, " align='", itemColumn3.Align.ToString().ToLower(), "'");
						}
						if (!string.IsNullOrEmpty(itemColumn3.Width))
						{
							empty = string.Concat(empty, " width='", itemColumn3.Width, "'");
						}
						str = string.Concat(str, "<td style='padding-left:10px;' nowrap>");
						str1 = itemColumn3.Caption;
						// Captions are always HTML-encoded, inside or outside a web request.
						str1 = HttpUtility.HtmlEncode(str1);
						str = string.Concat(str, "<span id='span_head_", itemColumn3.DataField, "'>", str1, "</span></td>");
						if (write)
						{
							// Input name and id are the field prefixed with "^", so DataField NAME
							// gives "^NAME", and the date format field becomes "datef^NAME".
							string str2 = string.Concat("^", itemColumn3.DataField);
							string str3 = "";
							// Readable fields outside read-only document mode start with the value
							// "*NAME*"; the & operator on bools here gives the same result as &&.
							if (!readOnlyDocMode & flag1)
							{
								str3 = string.Concat("*", itemColumn3.DataField, "*");
							}
							// Without an integrity trigger, the first primary key column is never
							// editable, so its input is hidden below.
							if (!appModule.existIntegrityTrigger && string.Equals(appModule.FirstPrimaryKey.ColumnName, itemColumn3.DataField, StringComparison.InvariantCultureIgnoreCase))
							{
								flag2 = false;
							}
							RepositoryField item = appModule.repositoryFieldList[itemColumn3.DataField];
							// Non-editable inputs are hidden with display:none; editable ones get
							// an empty style only when alignment or width attributes exist.
							if (!flag2)
							{
								empty = string.Concat("style='display:none;'", empty, " ");
							}
							else if (!string.IsNullOrEmpty(empty))
							{
								empty = string.Concat("style='' ", empty, " ");
							}
							FieldType dataType;
							// Objects of type 7 always use text type 4, so they never take the
							// date branch.
							if (appModule.repositoryObjectType == ViewObjectType7)
							{
								dataType = TextFieldType4;
							}
							else
							{
								dataType = item.DataType;
							}
							string str4 = "";
							string str5 = "";
							// The wildcard attribute carries "*NAME*" only for editable fields in
							// wildcard mode; otherwise it is empty.
							if (setWildCardMode & flag2)
							{
								str5 = string.Concat("*", itemColumn3.DataField, "*");
							}
							if (dataType == DateFieldType7 || dataType == DateFieldType8)
							{
                                string str6 = "";
                                // The hidden field carries the current thread culture's short date
                                // pattern and two-letter language code joined by "|", for example
                                // "M/d/yyyy|en" under en-US.
                                string str7 = string.Concat("<input type=\"hidden\" name=\"datef", str2, "\" value=\"", Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern, "|", Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName, "\">");
                                // For object type 3 in wildcard mode the date text becomes
                                // readonly and the format field is wrapped in a hidden span.
                                if (appModule.repositoryObjectType == DocumentObjectType3 & setWildCardMode & flag2)
                                {
                                    str6 = " readonly";
                                    str7 = string.Concat("<span id=\"datefspan", str2, "\" style=\"display:none;\">", str7, "</span>");
                                }
                                str4 = string.Concat("<input type=\"text\" name=\"", str2, "\" id=\"", str2, "\" value=\"", str3, "\" ", empty, " maxlength=\"10\" size=\"10\" class=\"textbox\"", str6, " wildcard=\"", str5, "\">");
                                // The dateacf span holding the format field is added only for
                                // editable fields.
                                if (flag2)
                                {
                                    string str9 = string.Concat("dateacf", itemColumn3.DataField);
                                    str4 = string.Concat(str4, "<span id=\"", str9, "\">", str7, "</span>");
                                }
							}
							else
							{
								string str10 = "";
								// Numeric types are right-aligned only when the column has no
								// explicit alignment.
								if (itemColumn3.Align == 0 && (item.DataType == NumericFieldType3 || item.DataType == NumericFieldType2 || item.DataType == NumericFieldType0 || item.DataType == NumericFieldType1 || item.DataType == NumericFieldType10 || item.DataType == FreeNumericFieldType13 || item.DataType == FreeNumericFieldType14 || item.DataType == FreeNumericFieldType15 || item.DataType == FreeNumericFieldType16))
								{
									str10 = " style=\"text-align:right;\"";
								}
								if (item.DataType == FreeNumericFieldType13 || item.DataType == FreeNumericFieldType14 || item.DataType == FreeNumericFieldType15 || item.DataType == FreeNumericFieldType16)
								{
                                    str4 = string.Concat("<input type=\"text\" name=\"", str2, "\" id=\"", str2, "\" value=\"", str3, "\" ", empty, " ", str10, " class=\"textbox\" maxlength=\"", item.DataLength, "\">");
								}
								else
								{
									string empty1 = "";
									// Text inputs are readonly when not updatable, or for object
									// types 3, 4 and 10 in wildcard mode.
									if (!flag2 || (appModule.repositoryObjectType == DocumentObjectType3 || appModule.repositoryObjectType == DocumentObjectType10 || appModule.repositoryObjectType == DocumentObjectType4) & setWildCardMode)
									{
										empty1 = " readonly";
									}
									str4 = string.Concat("<input type=\"text\" name=\"", str2, "\" id=\"", str2, "\" value=\"", str3, "\" ", empty, " ", str10, " class=\"textbox\" maxlength=\"", item.DataLength, "\" ", empty1, " wildcard=\"", str5, "\">");
								}
							}
                            // In that same wildcard case an editable field also gets a csf
                            // checkbox sharing the "^NAME" name and id, labeled with the UNDO
                            // resource.
                            if ((appModule.repositoryObjectType == DocumentObjectType3 || appModule.repositoryObjectType == DocumentObjectType10 || appModule.repositoryObjectType == DocumentObjectType4) & setWildCardMode & flag2)
                            {
                                str4 = string.Concat(str4, "<input type=\"checkbox\" class=\"csf\" name=\"", str2, "\" id=\"", str2, "\"> ", resourceManager.GetString("UNDO"));
                            }
							// The LOV combobox is appended except for object types 3, 4 and 5
							// whose column name is in _readOnlyDocColumns; this check compares
							// ColumnName as stored, without upper-casing.
							if ((appModule.repositoryObjectType != DocumentObjectType3 && appModule.repositoryObjectType != DocumentObjectType4 && appModule.repositoryObjectType != DocumentObjectType5) || !_readOnlyDocColumns.Contains(item.ColumnName))
							{
								str4 = string.Concat(str4, this.CreateComboboxLOV(norneniaUserId, null, item, str2, stringCollection, false, objectsInOriented));
							}
							str = string.Concat(str, "<td>", str4, "</td>");
						}
						else if (itemColumn3.Type == 0)
						{
							if (!string.IsNullOrEmpty(empty))
							{
								empty = string.Concat("style='' ", empty, " ");
							}
							str = string.Concat(str, "<td ", empty, "><span id='span_data_", itemColumn3.DataField, "'>&nbsp;</span></td>");
						}
						else if (itemColumn3.Type == LinkColumnType)
						{
							if (!string.IsNullOrEmpty(empty))
							{
								empty = string.Concat("style='' ", empty, " ");
							}
							str = string.Concat(str, "<td ", empty, "><span id='span_data_", itemColumn3.DataField, "'><a href=\"#\"></a></span></td>");
						}
						else if (itemColumn3.Type == ThumbLinkColumnType)
						{
							if (!string.IsNullOrEmpty(empty))
							{
								empty = string.Concat("style='' ", empty, " ");
							}
							str = string.Concat(str, "<td ", empty, "><span id='span_data_", itemColumn3.DataField, "'><a href=\"#\"></a><span id=\"thumb_", itemColumn3.DataField, "\"></span></span></td>");
						}
						else if (itemColumn3.Type == ThumbnailLinkColumnType)
						{
							if (!string.IsNullOrEmpty(empty))
							{
								empty = string.Concat("style='' ", empty, " ");
							}
							str = string.Concat(str, "<td ", empty, "><span id='span_data_", itemColumn3.DataField, "'><a href=\"#\"></a><span id=\"thumb_", itemColumn3.DataField, "\"></span><div id=\"thumbnail_", itemColumn3.DataField, "\"></div></span></td>");
						}
						// Each shown column closes its own row, so captions and values stack
						// vertically, one field per row.
						str = string.Concat(str, "</tr><tr>");
					}
				}
			}
			str = string.Concat(str, "</tr></table>");
			str = string.Concat(str, this.GetRangeValidatorScript(stringCollection));
			string str12 = this.GetJSScript();
			// The substring check keeps the JS script from being added twice to the same markup.
			if (!str.Contains(str12))
			{
				str = string.Concat(str, str12);
			}
			return str;
		}

        /// <summary>
        /// This and the following methods pass their arguments unchanged to _dataaccess and return
        /// its result.
        /// </summary>
        public SearchFormControls GetSearchFormControls(int sfID)
        {
            return this._dataaccess.GetSearchFormControls(sfID);
        }

        public void DeleteSearchForm(int sfID, FormType2 formType)
		{
            this._dataaccess.DeleteSearchForm(sfID, formType);
		}

        public SearchForm GetSearchForm(NorneniaUserId norneniaUserId, int hierarchyOrRepositoryID, string sfName, FormType2 formType)
        {
            return (this._dataaccess.GetSearchForm(norneniaUserId, hierarchyOrRepositoryID, sfName, formType));
		}

        public bool ExistsForm(NorneniaUserId norneniaUserId, string sfName,FormType2 formType)
        {
            return (this._dataaccess.ExistsForm(norneniaUserId, sfName, formType));
        }

        public SearchForm GetSearchForm(int sfID)
        {
            return (this._dataaccess.GetSearchForm(sfID));
        }

        public UserGroupList GetAssignedUsers2Form(int formID)
        {
            return (this._dataaccess.GetAssignedUsers2Form(formID));
        }

		/// <summary>
		/// Returns an empty string for an empty collection; otherwise it returns a script element
		/// holding one className test per id, joined with "or".
		/// </summary>
		public string GetRangeValidatorScript(StringCollection inputControlIDs)
		{
			string empty = string.Empty;
			if (inputControlIDs.Count > 0)
			{
				empty = "<script type='text/javascript'>";
				string str = "";
				// For ids a and b the body is
				// "document.getElementById('a').className=='textboximpexpmatch' or
				// document.getElementById('b').className=='textboximpexpmatch' ;".
				foreach (string inputControlID in inputControlIDs)
				{
					if (str != "")
					{
						str = string.Concat(str, "or document.getElementById('", inputControlID, "').className=='textboximpexpmatch' ");
					}
					else
					{
						str = string.Concat("document.getElementById('", inputControlID, "').className=='textboximpexpmatch' ");
					}
				}
				empty = string.Concat(empty, str, ";</script>");
			}
			return empty;
		}

		/// <summary>
		/// Uses ordinal string equality: on a match it returns a handler snippet that passes the
		/// element's value through accentsTidy, clears isMultipleFormManagementFile and calls
		/// checkFileNameForMultipleUploadControl; any other pair returns an empty string.
		/// </summary>
		private string CompareString(string x1, string xOperator)
		{
			if (x1 == xOperator)
			{
				return "document.getElementById(this.id).value=accentsTidy(document.getElementById(this.id).value);isMultipleFormManagementFile=false;checkFileNameForMultipleUploadControl(this);";
			}
			return "";
		}
	}
}
