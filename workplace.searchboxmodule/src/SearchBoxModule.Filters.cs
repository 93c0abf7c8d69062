/*
 * Helpers for the search box module that assemble SQL filter text, sort-field names, field lists
 * and display captions from a search form's controls, resource strings and the hierarchy services.
 * Most of them walk form.searchControls.searchFormControls, and the four form types
 * PALMSAVETASKMONITORING, PALMSAVEENVISION, PALMOVERVIEW and SECURITY get column names without the
 * level ID. GetFilter recurses through parent lookup links and keeps a list of visited parents so
 * that a cycle throws instead of recursing forever.
 */
using System;
using System.Collections.Generic;
using System.Text;
using workplace.plugin;
using System.Resources;
using System.Reflection;
using Nornenia;
using Nornenia.Common;
using System.Data;
using System.Collections.Specialized;

namespace workplace.searchboxmodule
{
	public partial class SearchBoxModule : wpcommon.communication.IModuleProcessing, IModuleModel
	{
		#region Private Methods
		private string GetBaseSQLFilter()
		{
			// The four resource fragments are joined in this fixed order with no separators added,
			// so any spacing or "and" must come from the resources themselves.
			return SearchBoxResource.SearchFilterDBID + SearchBoxResource.SearchFilterSchemaType + SearchBoxResource.SearchFilterRepType + SearchBoxResource.SearchFilterAction;
		}

		private string GetDBIDInString(StringCollection db)
		{
			// An empty collection returns an empty string, so callers can append the result to a
			// filter without checking.
			string dbNameInString = string.Empty;
			if (db.Count > 0)
			{
				dbNameInString += " and "; //AND DB_DBID IN(1,2)
				dbNameInString += "DB_DBID ";//start
				dbNameInString += "IN(";

				foreach (string name in db)
				{
					// Quotes inside a name are doubled and a null name becomes '', so ["1","2"]
					// yields " and DB_DBID IN('1','2')".
					dbNameInString += "'" + (name ?? string.Empty).Replace("'", "''") + "'";
					dbNameInString += ",";
				}
				dbNameInString = dbNameInString.TrimEnd(',');
				dbNameInString += ")"; //end
			}

			return dbNameInString;
		}

		/// <summary>
		/// This function will find the lookup repository and calculate the sort field for the providaed form control
		/// </summary>
		private void GetSortedFieldName(SearchBoxCommon.SearchForm form, int fieldID, out string sortedFieldName, out string sortedFieldCaption, out bool isLookupDateField, out int lookupRepositoryID)
		{
			// The out values keep these defaults when no control matches fieldID.
			sortedFieldName = null;
			sortedFieldCaption = null;
			isLookupDateField = false;
			lookupRepositoryID = 0;

			//for date look up fields, return view column name as sort column
			string prefix = "";
			foreach (SearchBoxCommon.SearchFormControl3 control in form.searchControls.searchFormControls)
			{
				if (control.repositoryFieldID == fieldID)
				{
					sortedFieldCaption = control.caption;
					// Lookup date and date-range controls sort on the " ListDates" prefix and all
					// other controls on " Item".
					isLookupDateField = (control.formControlType == SearchBoxCommon.FormControlType2.SEARCH_TEXT_LOOKUPDATE_FIELDCONTROL)
						|| (control.formControlType == SearchBoxCommon.FormControlType2.SEARCH_TEXT_LOOKUPDATERANGE_FIELDCONTROL);
					if (isLookupDateField)
					{
						prefix = " ListDates";
					}
					else
					{
						prefix = " Item";
					}

					if (form.FormType == SearchBoxCommon.FormType2.PALMSAVETASKMONITORING ||
						form.FormType == SearchBoxCommon.FormType2.PALMSAVEENVISION ||
						form.FormType == SearchBoxCommon.FormType2.PALMOVERVIEW ||
						form.FormType == SearchBoxCommon.FormType2.SECURITY
						)
					{
						sortedFieldName = prefix + "." + control.columnName;
					}
					else
					{
						// For example, levelID 2 and column Name give " Item.2.Name", leading
						// space included.
						sortedFieldName = prefix + "." + control.levelID.ToString() + "." + control.columnName;
					}

					//for lookup field return the columnname from the lookup repositoryid
					lookupRepositoryID = control.lookupRepositoryID;
					// Only the first control with this repository field ID is used.
					break;
				}
			}
		}


		/// <summary>
		/// Starts the recursion with an empty visited list.
		/// </summary>
		private string GetFilter(SearchBoxCommon.SearchForm form, int parent, string on)
		{
			System.Collections.Generic.List<int> parentProcessed = new System.Collections.Generic.List<int>();
			return GetFilter(form, parent, on, parentProcessed, parent);
		}

		private string GetFilter(SearchBoxCommon.SearchForm form, int parent, string on, System.Collections.Generic.IList<int> parentProcessed, int initailParent)
		{
			string ssFilter = "";
			// Seeing a parent again means the lookup parent links form a cycle, so this stops the
			// recursion instead of overflowing the stack.
			if (parentProcessed.Contains(parent))
			{
                throw new System.ApplicationException("INFINITE LOOP.");
			}
			foreach (SearchBoxCommon.SearchFormControl3 control in form.searchControls.searchFormControls)
			{
				if (control.parentLookupRepositoryFieldID == parent)
				{
					// The parent is marked before recursing into the child, so a child chain that
					// leads back here hits the check above.
					parentProcessed.Add(parent);
					// Filters for deeper children come first, and " and " is added only when text
					// already exists.
					ssFilter += GetFilter(form, control.repositoryFieldID, on, parentProcessed, initailParent);
					ssFilter += ssFilter.Length > 0 ? " and " : "";

					if (form.FormType == SearchBoxCommon.FormType2.PALMSAVETASKMONITORING || form.FormType == SearchBoxCommon.FormType2.PALMSAVEENVISION || form.FormType == SearchBoxCommon.FormType2.PALMOVERVIEW || form.FormType == SearchBoxCommon.FormType2.SECURITY)
					{
						ssFilter += on + "." + control.columnName + "='";
						ssFilter += on + "." + control.columnName + "'";
                    }
					else
					{
						ssFilter += on + "." + control.levelID.ToString() + "." + control.columnName + "='";
						ssFilter += on + "." + control.levelID.ToString() + "." + control.columnName + "'";
                    }
				}
			}
			return ssFilter;
		}

		private HierarchyModule.Services HierarchyServices
		{
			// The hierarchy services are fetched anew on each access.
			get { return HierarchyModule.HierarchyModule.GetServices(); }
		}

		#endregion Private

		#region Public Methods
		public void PublishSearchform(int formID)
		{
			_dataaccess.PublishSearchform(formID);
		}
		#endregion Public Methods

		/// <summary>
		/// DataAccess object
		/// </summary>
		public DataAccess DataAccess { get { return _dataaccess; } }

		/// <summary>
		/// Returns a List of Repository fields
		/// </summary>
		public System.Collections.Generic.List<string> GetRepositoryFormFields(int repositoryID, int hierarchyId, int levelID, SearchBoxCommon.FormType2 formType)
		{
			System.Collections.Generic.List<string> resultFormat = new System.Collections.Generic.List<string>();
			// A saved form for the repository takes priority, and its control column names are
			// returned in order.
			SearchBoxCommon.SearchForm form = _dataaccess.GetFormForRepository(repositoryID, formType);
			if (form != null)
			{
				foreach (object objFormControl in form.searchControls.searchFormControls)
				{
					SearchBoxCommon.SearchFormControl3 formControl = (SearchBoxCommon.SearchFormControl3)objFormControl;
					resultFormat.Add(formControl.columnName);
				}
			}
			else
			{
				SearchBoxCommon.ResultFormat3 repResultFormat = null;
				// Without a form, a positive levelID uses that hierarchy level's result format;
				// otherwise the repository's own result format is used.
				if (levelID > 0)
				{
					repResultFormat = ((HierarchyCommon.HierarchyLevelInfo)this.HierarchyServices.GetHierarchyLevel(hierarchyId, levelID)).ResultFormat;
				}
				else
				{
					repResultFormat = this.HierarchyServices.GetRepository(repositoryID, false).resultFormat;
				}
				foreach (SearchBoxCommon.ItemColumn3 itemColumn in repResultFormat.ItemColumns)
				{
					resultFormat.Add(itemColumn.DataField);
				}
			}
			return resultFormat;
		}

		private workplace.AccessControlModule.Services AccessControlServices
		{
			get { return workplace.AccessControlModule.AccessControlModule.GetServices(); }
		}

		public string GetLocalizedOperatorText(string operatorName, ResourceManager resManager)
		{
			// Falls back to the module's SearchBoxResource resources in this assembly when no
			// manager is passed in.
			if (resManager == null)
				resManager = new ResourceManager(this.GetType().Namespace + ".SearchBoxResource", Assembly.GetAssembly(this.GetType()));

			// Only these six operator names are localized; any other name, or null, is returned
			// unchanged.
			if (operatorName != null && (operatorName == "Equal" || operatorName == "NotEqual" || operatorName == "StartsWith" || operatorName == "EndsWith" || operatorName == "Contains" || operatorName == "DoesNotContain"))
			{
				return resManager.GetString(operatorName.Replace(" ", ""));
			}

			return operatorName;
		}
		
		private string UpdateCaption(string resultItem, string newCaption)
		{
			// The search starts at the second-to-last character, skipping the final '>'. For
			// "<div>Old</div>" it finds index 4, keeping "<div>" and dropping the old caption and
			// closing tag.
			int indexOFClosingElement = resultItem.LastIndexOf('>', resultItem.Length - 2);
			resultItem = resultItem.Substring(0, indexOFClosingElement + 1);
			// The new caption is followed by the image resource and a closing column element.
			resultItem = resultItem + newCaption + SearchBoxResource.ElementImages + OpeningElement + SearchBoxResource.SlashDvColumn + ClosingElement;
			return resultItem;
		}
	}

}
