namespace SearchBoxCommon
{
	using System;
	using System.Web;
	using System.IO;
	using System.Xml.Serialization;
	using log4net;
	using Nornenia.API.Loader;

	[Serializable]
	[System.Diagnostics.DebuggerDisplay("name={Name} controls={searchControls.Count}")]
  public partial class SearchForm: IComparable, IComponent, ICloneable
	{
    private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

    private int id;
    private string name = "";
    private string description = "";
    private string archive = "";
    private int hierarchyID;
    private int repositoryID;
    private int userID;
    private string user = "";
    private FormType2 formType;
    private DateTime creationDate;
    private DateTime lastModification;
    public SearchFormControls searchControls;
    private string htmlSearchForm;
    private bool published;
    private bool displayFirstDoc;
    private bool enableEditingPK;
    private int originalSfId;//original SearchForm ID.  used for recent query forms primarily
    private Nornenia.API.ResultModeType resultModeType;
    private int guid; //unique identifier
    private string internalID;
		#region IComponent
		private string componentID;
		private DependentObjectList dependentObjects;
		#endregion

    public SearchForm()
    {
      searchControls = new SearchFormControls();
    }

		#region XML (de)Serializer
		/// <summary>
		/// serialize the current document to a xml string.
		/// </summary>
		/// <returns>returns the serialized document.</returns>
    public static string serialize(SearchForm sc)
    {
      // XmlSerializer writes only public read/write properties and public fields, so the private
      // fields appear only through their properties.
      StringWriter w = new StringWriter();
      XmlSerializer s = new XmlSerializer(typeof(SearchForm));
      s.Serialize(w, sc);
      string ss = w.ToString();
      w.Close();
      return ss;
    }
		/// <summary>
		/// deserialize the given document and initialize the current instance.
		/// </summary>
		/// <param name="xml">the xml serialized document.</param>
    public static SearchForm deserialize(string xml)
    {
      StringReader r = new StringReader(xml);
      XmlSerializer s = new XmlSerializer(typeof(SearchForm));
      // Throws InvalidOperationException when the XML does not describe a SearchForm.
      return (SearchForm)s.Deserialize(r);
    }
		#endregion

    /// <summary>
    /// Gets a new instance of Nornenia.Forms.Search.SearchFormData filled with the values of this search form.
    /// </summary>
    /// <returns></returns>
    public Nornenia.Forms.Search.SearchFormData GetNorneniaForm()
    {
      return GetNorneniaForm(this);
    }

    /// <summary>
    /// Merges the values of the given search form into this one.
    /// </summary>
    /// <param name="newForm"></param>
    public SearchForm MergeNewForm(Nornenia.Forms.Search.SearchFormData newForm)
    {
      // Only controls whose repository field exists in newForm and has a value are updated.
      // Everything else keeps its stored value and operator.
      foreach (SearchFormControl3 sfc in searchControls.searchFormControls)
      {
        Nornenia.Forms.Search.IFormSearchField ff = newForm.GetFieldByRepositoryID(sfc.repositoryFieldID) as Nornenia.Forms.Search.IFormSearchField;
        if (ff != null)
        {
          if (ff.HasValue())
          {
            if (ff is Nornenia.Forms.Search.SearchListField)
            {
              Nornenia.Forms.Search.SearchListField list = (Nornenia.Forms.Search.SearchListField)ff;
              // For list fields, a Value that is not a string becomes null here, and every
              // selected entry is kept as text in _multipleValues.
              sfc._value = list.Value as string;
              sfc.Value = sfc._value;
              sfc._multipleValues = list.MultipleValues.AllText;
            }
            else
            {
              // Non-list values are kept both as text and as the original object. ff.Value must be
              // non-null here because ToString is called on it.
              sfc._value = ff.Value.ToString();
              sfc.Value = ff.Value;
            }
            sfc.searchOperator = ff.SearchOperator;
          }
        }
      }
      // Returns this instance, changed in place, and not a copy.
      return this;
    }

    #region IComparable Members

    public int CompareTo(object o)
    {
      if (o is SearchForm)
      {
        SearchForm sf2 = (SearchForm)o;
        // Ordering is by the raw name field, case-sensitive and culture-aware, without the
        // localized caption. A null name throws here.
        return this.name.CompareTo(sf2.name);
      }
      else
        throw new ApplicationException("Cannot compare to an object that is not a SearchForm");
    }

    #endregion

    public void Add(SearchFormControl3 sfc)
    {
      // A control that fails to add is logged and skipped, so the form stays usable with fewer
      // controls.
      try
      {
        searchControls.Add(sfc);
      }
      catch (Exception e)
      {
        _log.Warn("Failed to add search control \n" + e.ToString());
        _log.Warn("Failed search form: \n" + this.ToString());
      }
    }

    public bool IsSearchForm
    {
      // Only these five types count as search forms. Item, workflow, property, classification and
      // IP forms do not.
      get { return formType == FormType2.SavedSearchform ||
               formType == FormType2.PublicSearchform ||
               formType == FormType2.MySearchform ||
               formType == FormType2.RecentQueryForm ||
               formType == FormType2.HiddenSearchForm; }
    }

    public static FormType2 GetFormTypeFromString(string formType)
    {
      // Null and unknown strings both throw. The accepted strings are the ones GetStringFormType
      // produces, so the two methods must stay in step.
      if (formType != null)
      {
        switch (formType)
        {
          case "master_item":
            return FormType2.MasterItemForm;
          case "wf_tab":
            return FormType2.WorkflowForm;
          case "doc_props":
            return FormType2.DocPropertiesForm;
          case "classification":
            return FormType2.ClassificationForm;
          case "mysearch":
            return FormType2.MySearchform;
          case "publicsearch":
            return FormType2.PublicSearchform;
          case "savedsearch":
            return FormType2.SavedSearchform;
          case "recentqueryform":
            return FormType2.RecentQueryForm;
          case "hiddensearchform":
            return FormType2.HiddenSearchForm;
          case "ip_search_form":
            return FormType2.IP_SearchForm;
          // For the form types of the search box module: the stored text is the lower-case name (Classification: "classificationsearch").
          case "repository":
            return FormType2.Repository;
          case "searchform":
            return FormType2.SearchForm;
          case "lookup":
            return FormType2.Lookup;
          case "spatial":
            return FormType2.Spatial;
          case "searchtask":
            return FormType2.SearchTask;
          case "searchtaskforlookup":
            return FormType2.SearchTaskForLookup;
          case "hierarchy":
            return FormType2.Hierarchy;
          case "edit":
            return FormType2.Edit;
          case "fulltext":
            return FormType2.Fulltext;
          case "classificationsearch":
            return FormType2.Classification;
          case "documentproperty":
            return FormType2.DocumentProperty;
          case "workflowsearch":
            return FormType2.WorkflowSearch;
          case "notnamedsearch":
            return FormType2.NotNamedSearch;
          case "hidden":
            return FormType2.Hidden;
          case "hiddenpublished":
            return FormType2.HiddenPublished;
          case "published":
            return FormType2.Published;
          case "predefined":
            return FormType2.Predefined;
          case "recentquery":
            return FormType2.RecentQuery;
          case "recentqueries":
            return FormType2.RecentQueries;
          case "storage":
            return FormType2.Storage;
          case "searchformbackup":
            return FormType2.SearchFormBackup;
          case "searchformmask":
            return FormType2.SearchFormMask;
          case "palmsavetaskmonitoring":
            return FormType2.PALMSAVETASKMONITORING;
          case "palmsaveenvision":
            return FormType2.PALMSAVEENVISION;
          case "palmoverview":
            return FormType2.PALMOVERVIEW;
          case "security":
            return FormType2.SECURITY;
          default:
            throw new Exception("Method:GetFormTypeFromString(): Shouldn't have got to this point: type=" + formType + "unknown");
        };
      }
      throw new Exception("Method:GetFormTypeFromString(): Shouldn't have got to this point: type=" + formType + "unknown");
    }

    public static string GetStringFormType(FormType2 formType)
    {
      // Any FormType2 value without a case throws, so a new form type needs a case here.
      switch (formType)
      {
        case FormType2.MasterItemForm:
          return "master_item";
        case FormType2.WorkflowForm:
          return "wf_tab";
        case FormType2.DocPropertiesForm:
          return "doc_props";
        case FormType2.ClassificationForm:
          return "classification";
        case FormType2.MySearchform:
          return "mysearch";
        case FormType2.PublicSearchform:
          return "publicsearch";
        case FormType2.SavedSearchform:
          return "savedsearch";
        case FormType2.RecentQueryForm:
          return "recentqueryform";
        case FormType2.HiddenSearchForm:
          return "hiddensearchform";
        case FormType2.IP_SearchForm:
          return "ip_search_form";
        // For the form types of the search box module: the stored text is the lower-case name (Classification: "classificationsearch").
        case FormType2.Repository:
          return "repository";
        case FormType2.SearchForm:
          return "searchform";
        case FormType2.Lookup:
          return "lookup";
        case FormType2.Spatial:
          return "spatial";
        case FormType2.SearchTask:
          return "searchtask";
        case FormType2.SearchTaskForLookup:
          return "searchtaskforlookup";
        case FormType2.Hierarchy:
          return "hierarchy";
        case FormType2.Edit:
          return "edit";
        case FormType2.Fulltext:
          return "fulltext";
        case FormType2.Classification:
          return "classificationsearch";
        case FormType2.DocumentProperty:
          return "documentproperty";
        case FormType2.WorkflowSearch:
          return "workflowsearch";
        case FormType2.NotNamedSearch:
          return "notnamedsearch";
        case FormType2.Hidden:
          return "hidden";
        case FormType2.HiddenPublished:
          return "hiddenpublished";
        case FormType2.Published:
          return "published";
        case FormType2.Predefined:
          return "predefined";
        case FormType2.RecentQuery:
          return "recentquery";
        case FormType2.RecentQueries:
          return "recentqueries";
        case FormType2.Storage:
          return "storage";
        case FormType2.SearchFormBackup:
          return "searchformbackup";
        case FormType2.SearchFormMask:
          return "searchformmask";
        case FormType2.PALMSAVETASKMONITORING:
          return "palmsavetaskmonitoring";
        case FormType2.PALMSAVEENVISION:
          return "palmsaveenvision";
        case FormType2.PALMOVERVIEW:
          return "palmoverview";
        case FormType2.SECURITY:
          return "security";
        default:
          throw new Exception("Method:GetFormTypeFromString(): Shouldn't have got to this point: type=" + formType + "unknown");
      }
    }

    public static string SwitchHtmlFormToQueryMode(string htmlForm)
    {
      // Each replacement undoes the edit-mode markup: hidden elements are made visible and the
      // "_dip" toolbar button classes lose their suffix.
      htmlForm = htmlForm.Replace("visibility: hidden", "visibility: visible");
      htmlForm = htmlForm.Replace("toolbarbutton_first_dip", "toolbarbutton_first");
      htmlForm = htmlForm.Replace("toolbarbutton_last_dip", "toolbarbutton_last");

      return htmlForm;
    }

    public static string SwitchHtmlFormToEditMode(string htmlForm)
    {
      htmlForm = htmlForm.Replace("visibility: visible", "visibility: hidden");
      htmlForm = htmlForm.Replace("toolbarbutton_first", "toolbarbutton_first_dip");
      htmlForm = htmlForm.Replace("toolbarbutton_last", "toolbarbutton_last_dip");

      return htmlForm;
    }

		public static string GetSearchControlsOverview(SearchForm sf, string resModeTypeText, string[] resModeTypesText)
    {
			string res = "<div style={1;width:100%;height:100%;overflow:auto;}>";
			string overviewFormat = "<table style='width:100%'><tr><th> {0} </th><td> {1} &nbsp;</td><td>{2}</td></tr></table>";

			foreach (SearchFormControl3 f in sf.searchControls.searchFormControls)
			{
				// Hidden controls never appear in the overview.
				if (f.formControlType != FormControlType2.Hidden)
				{
					string val = "";
					// HAVING_GLOSSARY values hold parts separated by '|'. Only the first two are
					// shown, joined by a space; for example "A|B|C" displays as "A B".
					if (f.searchOperator == "HAVING_GLOSSARY")
					{
						string[] vals = f._value.Split('|');
						if (vals.Length > 1)
							val = vals[0] + " " + vals[1];
						else
							val = f._value;
					}
					else
						val = f._value;

					// Controls with an empty value add no row. A null _value is not empty, so it
					// still adds one.
					if (val != "")
						res += String.Format(overviewFormat, get_html(f.caption), get_html(f.searchOperator), get_html(val));    
				}
			}

			// The result mode's integer value indexes resModeTypesText, so the array needs an
			// entry for every mode this getter can return.
			res += String.Format("{0} - <i>{1}</i>", resModeTypeText, resModeTypesText[(int)(sf.ResultModeType)]);
			res += "</div>";
			return res;
		}

		private static string get_html(string text)
		{
			// Null and empty input come back unchanged.
			if (string.IsNullOrEmpty(text))
				return text;

			text = text.Replace("<", "&lt;");
			text = text.Replace(">","&gt;");
			text = text.Replace("\"", "&quot;");

			return HttpUtility.HtmlEncode(text);
		}
		#region SearchForm Property Implementations
		/// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>The value of the identifier.</value>
    public int ID
    {
      get { return id; }
      set { id = value; }
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The value of the name.</value>
    public string Name
    {
      get 
	  {
		// The getter may overwrite the stored name with a caption for the current UI language,
		// looked up by GUID. Reading Name can therefore change the field.
		Nornenia.API.LocalizationUtility.GetCaption(System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName,
		  this.GUID, ref this.name);

	    return name; 
	  }
      set { name = value; }
    }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The value of the description.</value>
    public string Description
    {
      get { return description; }
      set { description = value; }
    }

    /// <summary>
    /// Gets or sets the archive.
    /// </summary>
    /// <value>The value of the archive.</value>
    public string Archive
    {
      get { return archive; }
      set { archive = value; }
    }

    /// <summary>
    /// Gets or sets the identifier of the hierarchy.
    /// </summary>
    /// <value>The value of the identifier of the hierarchy.</value>
    public int HierarchyID
    {
      get { return hierarchyID; }
      set { hierarchyID = value; }
    }

    /// <summary>
    /// Gets or sets the identifier of the repository.
    /// </summary>
    /// <value>The value of the identifier of the repository.</value>
    public int RepositoryID
    {
      get { return repositoryID; }
      set { repositoryID = value; }
    }

    /// <summary>
    /// Gets or sets the identifier of the user.
    /// </summary>
    /// <value>The value of the identifier of the user.</value>
    public int UserID
    {
      get { return userID; }
      set { userID = value; }
    }

    /// <summary>
    /// Gets or sets the name of the user.
    /// </summary>
    /// <value>The value of the name of the user.</value>
    public string User
    {
      get { return user; }
      set { user = value; }
    }

    /// <summary>
    /// Gets or sets the type of the form.
    /// </summary>
    /// <value>The value of the type of the form.</value>
    public FormType2 FormType
    {
      get { return formType; }
      set { formType = value; }
    }

    /// <summary>
    /// Gets or sets the creation date.
    /// </summary>
    /// <value>The value of the creation date.</value>
    public DateTime CreationDate
    {
      get { return creationDate; }
      set { creationDate = value; }
    }

    /// <summary>
    /// Gets or sets the last modification.
    /// </summary>
    /// <value>The value of the last modification.</value>
    public DateTime LastModification
    {
      get { return lastModification; }
      set { lastModification = value; }
    }

    /// <summary>
    /// Gets or sets the HTML search form.
    /// </summary>
    /// <value>The value of the HTML search form.</value>
    public string HtmlSearchForm
    {
      get { return htmlSearchForm; }
      set { htmlSearchForm = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="SearchForm"/> is published.
    /// </summary>
    /// <value><c>true</c> if published; otherwise, <c>false</c>.</value>
    public bool Published
    {
      get { return published; }
      set { published = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [display first doc].
    /// </summary>
    /// <value><c>true</c> if [display first doc]; otherwise, <c>false</c>.</value>
    public bool DisplayFirstDoc
    {
      get { return displayFirstDoc; }
      set { displayFirstDoc = value; }
    }

		/// <summary>
		/// Gets or sets a value indicating whether [enable editind PK].
		/// </summary>
		/// <value><c>true</c> if [enable editing PK]; otherwise, <c>false</c>.</value>
		public bool EnableEditingPK
		{
			get { return enableEditingPK; }
			set { enableEditingPK = value; }
		}


		/// <summary>
		/// Gets or sets the original SfId (for RecentQueries).
		/// </summary>
		/// <value>The original SfId.</value>
		public int OriginalSfId
		{
			get { return originalSfId; }
			set { originalSfId = value; }
		}

    /// <summary>
    /// Gets or sets the type of the result mode.
    /// </summary>
    /// <value>The type of the result mode.</value>
     public Nornenia.API.ResultModeType ResultModeType
    {
      get 
      {
        // Stored values of detailed_long_list or -1 are reported as icon_long_list, so a form that
        // serializes and reloads through this getter keeps icon_long_list from then on.
        if (this.resultModeType == Nornenia.API.ResultModeType.detailed_long_list || (int)this.resultModeType == -1 )  // ResultModeType.textMode
          return Nornenia.API.ResultModeType.icon_long_list;
        
        return this.resultModeType;
      }
      set {resultModeType = value; }
    }

    /// <summary>
    /// Gets or sets the unique identifier.
    /// </summary>
    /// <value>The unique identifier.</value>
    public int GUID
    {
	  get { return guid; }
      set { guid = value; }
    }

		#region IComponent
		/// <summary>
		/// Gets or sets the javascript component ID.
		/// </summary>
		/// <value>The component ID.</value>
		public string ComponentID
		{
			get { return this.componentID;}
			set { this.componentID = value;}
		}
    /// <summary>
    /// column internalID
    /// </summary>
	  public string InternalID
    {
      get { return this.internalID; }
      set { this.internalID = value; }
    }	
		/// <summary>
		/// Gets or sets the list of dependent objects.
		/// </summary>
		/// <value>The dependent objects.</value>
		public DependentObjectList DependentObjects
		{
			get
			{
				// Created on first access, so this getter never returns null.
				if (null == dependentObjects)
				{
					dependentObjects = new DependentObjectList();
				}
				
				return this.dependentObjects;
			}
			
			set { this.dependentObjects = value; }
		}
		/// <summary>
		/// Removes dependency from object.
		/// </summary>
		/// <returns>True if dependency was removed from object, otherwise false.</returns>
		public bool RemoveDependency(IComponent component)
		{
			return DependentObjectList.RemoveDependency(this.DependentObjects, component, this);
		}
		#endregion
		#endregion
		#region ICloneable
    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>
    /// A new object that is a copy of this instance.
    /// </returns>
    public object Clone()
    {
      // searchControls is cloned. DependentObjects is assigned by reference, so both forms share
      // one list. Name goes through its getter, so the copy receives the localized caption.
      return new SearchForm()
      {
        Archive = this.Archive,
        ComponentID = this.ComponentID,
        CreationDate = this.CreationDate,
        DependentObjects = this.DependentObjects,
        Description = this.Description,
        DisplayFirstDoc = this.DisplayFirstDoc,
        EnableEditingPK = this.EnableEditingPK,
        FormType = this.FormType,
        HierarchyID = this.HierarchyID,
        HtmlSearchForm = this.HtmlSearchForm,
        ID = this.ID,
        InternalID = this.InternalID,
        LastModification = this.LastModification,
        Name = this.Name,
        OriginalSfId = this.OriginalSfId,
        Published = this.Published,
        RepositoryID = this.RepositoryID,
        ResultModeType = this.ResultModeType,
        searchControls = (SearchFormControls)this.searchControls.Clone(),
        User = this.User,
        UserID = this.UserID,
        GUID = this.GUID
      };
    }
    #endregion
  }
}
