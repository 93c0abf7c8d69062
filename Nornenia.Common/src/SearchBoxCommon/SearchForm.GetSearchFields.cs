namespace SearchBoxCommon
{
	using System.Collections.Generic;
	using System.Linq;
	using Nornenia.Forms.Search;

	public partial class SearchForm
	{
		/// <summary>
		/// For Searcher, which turns a stored search content into search fields: the search
		/// fields of the controls, converted as <see cref="GetNorneniaForm"/> converts a whole form's controls.
		/// </summary>
		public static List<IFormSearchField> GetSearchFields(List<SearchFormControl3> controls)
		{
			SearchForm searchForm = new SearchForm();
			if (controls != null)
			{
				foreach (SearchFormControl3 sfc in controls)
				{
					searchForm.searchControls.searchFormControls.Add(sfc);
				}
			}
			return GetNorneniaForm(searchForm).FormControls.OfType<IFormSearchField>().ToList();
		}
	}
}
