using System;

namespace SearchBoxCommon
{
  /// <summary>
  /// holds information about a search form.
  /// </summary>
  [Serializable]
  [System.Diagnostics.DebuggerDisplay("name={Name}")]
  public class SearchFormInfo
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SearchFormInfo"/> class.
    /// </summary>
    public SearchFormInfo()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SearchFormInfo"/> class.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="name">The name.</param>
    /// <param name="description">The description.</param>
    /// <param name="hierarchyID">The hierarchy ID.</param>
    public SearchFormInfo(int id, string name, string description, int hierarchyID)
    {
      // Values are stored as given. Null name or description is accepted.
      Id = id;
      Name = name;
      Description = description;
      HierarchyID = hierarchyID;
    }

    /// <summary>
    /// Gets or sets the identifier of the search form.
    /// </summary>
    /// <value>The value of the identifier of the search form.</value>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the name of the search form.
    /// </summary>
    /// <value>The value of the name of the search form.</value>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the the description of the search form.
    /// </summary>
    /// <value>The value of the the description of the search form.</value>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the hierarchy.
    /// </summary>
    /// <value>The value of the identifier of the hierarchy.</value>
    public int HierarchyID { get; set; }
  }
}
