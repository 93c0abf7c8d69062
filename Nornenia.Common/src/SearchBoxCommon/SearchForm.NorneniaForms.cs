namespace SearchBoxCommon
{
	using System;
	using Nornenia.Forms.Search;

	/// <summary>
	/// The conversion of a stored search form into Nornenia forms data, the counterpart of
	/// MergeNewForm.
	/// </summary>
	public partial class SearchForm
	{
		/// <summary>
		/// Builds Nornenia forms data with one search field per control of <paramref name="searchForm"/>:
		/// a list field holding the control's multiple values when it has any, otherwise a text
		/// field holding its single value. Each field keeps the control's repository field id,
		/// column name and operator (offered as the field's only operator), so MergeNewForm can write the values back.
		/// </summary>
		public static SearchFormData GetNorneniaForm(SearchForm searchForm)
		{
			if (searchForm == null)
			{
				throw new ArgumentNullException(nameof(searchForm));
			}

			SearchFormData form = new SearchFormData();
			if (searchForm.searchControls == null)
			{
				return form;
			}

			foreach (SearchFormControl3 sfc in searchForm.searchControls.searchFormControls)
			{
				IFormSearchField field;
				if (sfc._multipleValues != null && sfc._multipleValues.Length > 0)
				{
					SearchListField list = new SearchListField();
					// Stored values are loaded, not typed in: as when the forms set a search value,
					// events are off while filling, so adding values does not switch the operator.
					list.EnableEvents = false;
					foreach (string value in sfc._multipleValues)
					{
						if (value != null)
						{
							list.MultipleValues.Add(value);
						}
					}
					list.EnableEvents = true;
					field = list;
				}
				else
				{
					field = new SearchTextField();
				}

				field.RepositoryFieldID = sfc.repositoryFieldID;
				field.ColumnName = sfc.columnName;
				if (!string.IsNullOrEmpty(sfc.searchOperator))
				{
					// The forms fields accept only an operator of their list; the list offers the
					// control's operator.
					field.OperatorsList = new SearchOperators { new Nornenia.Forms.Search.SearchOperator(sfc.searchOperator, sfc.searchOperator) };
					field.SearchOperator = sfc.searchOperator;
				}
				if (!(field is SearchListField) && !string.IsNullOrEmpty(sfc._value))
				{
					field.Value = sfc._value;
				}

				field.Form = form;
				form.FormControls.Add(field);
			}

			return form;
		}
	}
}
