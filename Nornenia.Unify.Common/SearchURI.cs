using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A client search as the Unify service runs it: the search term (and the word at the caret for
    /// search-as-you-type), the context it runs in (site, element, document, category ...), the selected
    /// element and site type of that context, the criteria (attributes), a clicked contextor value and
    /// the sort.
    /// </summary>
    [DataContract]
    public partial class SearchURI
    {
        private List<SearchAttribute> attributes = new List<SearchAttribute>();

        [DataMember] public string SearchTerm { get; set; }
        /// <summary>The word being typed (search as you type); SetSearchTerm sets it to the term's last word.</summary>
        [DataMember] public string WordAtCaret { get; set; }
        /// <summary>Append the wildcard to the search term.</summary>
        [DataMember] public bool UseWildCard { get; set; }
        [DataMember] public DefinedSearchContext SearchContext { get; set; }
        /// <summary>Site type of the search context (SiteSearch, Category, Document).</summary>
        [DataMember] public HierarchySiteType SiteType { get; set; }
        /// <summary>Item uri (text) of the selected element / folder.</summary>
        [DataMember] public string SelectedElementItemURI { get; set; }
        /// <summary>The contextor (facet) value the user clicked, or null.</summary>
        [DataMember] public SearchContextorField ContextorFilter { get; set; }
        [DataMember] public MailField SortByMailField { get; set; }
        [DataMember] public bool SortDescending { get; set; }

        [DataMember]
        public List<SearchAttribute> Attributes
        {
            get { return attributes ?? (attributes = new List<SearchAttribute>()); }
            set { attributes = value; }
        }

        public SearchURI()
        {
            SearchTerm = string.Empty;
            SiteType = HierarchySiteType.Unspecified;
            SortByMailField = MailField.None;
        }

        public bool HasAttributes
        {
            get { return attributes != null && attributes.Count > 0; }
        }

        public void AddAttribute(SearchAttribute attribute)
        {
            if (attribute != null)
                Attributes.Add(attribute);
        }

        /// <returns>true when the attribute was part of the search.</returns>
        public bool RemoveAttribute(SearchAttribute attribute)
        {
            return attributes != null && attributes.Remove(attribute);
        }

        /// <summary>
        /// Sets the search term (null: empty) and the word at the caret (its last word).
        /// <paramref name="serverSettings"/> is the caller's server configuration; nothing of it
        /// changes the term.
        /// </summary>
        public void SetSearchTerm(string searchTerm, ServerSettings serverSettings)
        {
            SearchTerm = searchTerm ?? string.Empty;
            string trimmed = SearchTerm.TrimEnd();
            int lastSpace = trimmed.LastIndexOf(' ');
            WordAtCaret = lastSpace < 0 ? trimmed : trimmed.Substring(lastSpace + 1);
        }

        /// <summary>A copy with its own attribute list (the attributes themselves are shared).</summary>
        public SearchURI Clone(ServerSettings serverSettings)
        {
            var copy = (SearchURI)MemberwiseClone();
            copy.attributes = attributes == null ? new List<SearchAttribute>() : attributes.ToList();
            copy.WordAtCaret = WordAtCaret;
            return copy;
        }

        /// <summary>
        /// The restriction the search context puts on the kind of item: documents for a document
        /// context, elements for an element / folder context; none otherwise.
        /// </summary>
        public List<SearchParameter> GetSearchParameterFilter()
        {
            var result = new List<SearchParameter>();
            switch (SearchContext)
            {
                case DefinedSearchContext.Document:
                    result.Add(SearchParameter.CreateDocumentFilter());
                    break;
                case DefinedSearchContext.Element:
                case DefinedSearchContext.SelectedElement:
                case DefinedSearchContext.Folder:
                    result.Add(SearchParameter.CreateElementFilter());
                    break;
            }
            return result;
        }

        /// <summary>
        /// The site type the search is narrowed to: SiteType in a site, category or document context
        /// (when set), else null (all sites).
        /// </summary>
        public HierarchySiteType? GetHierarchySiteTypeFilter()
        {
            switch (SearchContext)
            {
                case DefinedSearchContext.SiteSearch:
                case DefinedSearchContext.Category:
                case DefinedSearchContext.Document:
                    if (SiteType != HierarchySiteType.Unspecified && SiteType != HierarchySiteType.None)
                        return SiteType;
                    break;
            }
            return null;
        }

        public override string ToString()
        {
            string attributeText = HasAttributes ? string.Join("; ", attributes.Select(a => a == null ? "" : a.DisplayForm)) : "";
            return $"SearchTerm={SearchTerm}, Context={SearchContext}, SiteType={SiteType}, SelectedElement={SelectedElementItemURI}, Attributes=[{attributeText}], Contextor=[{ContextorFilter}], Sort={SortByMailField}{(SortDescending ? " desc" : "")}";
        }
    }
}
