namespace SearchBoxCommon
{
  using System;
  using System.Collections;
  
  [Serializable]
	public class SearchFormList : ArrayList
  {
    public SearchFormList():base()
    {
    }
    /// <summary>
    /// Gets or sets the <see cref="SearchForm"/> at the specified index.
    /// </summary>
    /// <returns></returns>
    public new SearchForm this[int index]
    {
      // Throws InvalidCastException when the item at index is not a SearchForm. The untyped
      // ArrayList methods let any object in.
      get { return (SearchForm)base[index]; }
      set { base[index] = value; }
    }

    /// <summary>
    /// Determines whether the specified list contains a form with the specified name.
    /// </summary>
    /// <param name="formName">Name of the form.</param>
    /// <returns>
    /// 	<c>true</c> if the specified list contains [form name]; otherwise, <c>false</c>.
    /// </returns>
    public bool Contains(string formName)
    {
      // Name matching ignores case. The first match ends the loop, and an empty list gives false.
      foreach (SearchForm sf in this)
        if (string.Compare(sf.Name, formName, true) == 0)
          return true;
      return false;
    }
  }
}
