using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.Unify.Common.Search;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// One criterion of a client fulltext search (the Unify service's SearchManager and IUnifyWcf). It names its
    /// field in one of four ways: a document field (expanded to the site columns), an element field
    /// (expanded to the folder levels), a mail field, or a plain index field name (expanded to the levels
    /// when UseLevelLookup is set). A parameter with no field and SearchOp SearchOpStart/SearchOpEnd
    /// brackets a group (see <see cref="CreateGroup"/>).
    /// </summary>
    [DataContract]
    public partial class SearchParameter
    {
        /// <summary>Index field name (used when neither DocumentField nor ElementField is set).</summary>
        [DataMember] public string FieldName { get; set; }
        [DataMember] public DocumentField? DocumentField { get; set; }
        [DataMember] public ElementField? ElementField { get; set; }
        [DataMember] public MailField? MailField { get; set; }
        /// <summary>Site type whose columns / folder tables a document or element field is looked up in.</summary>
        [DataMember] public HierarchySiteType SiteType { get; set; }
        [DataMember] public SearchOccurance Occurance { get; set; }
        [DataMember] public SearchOperatorType SearchOp { get; set; }
        /// <summary>The value, or the two bounds (list) of a range.</summary>
        [DataMember] public object Values { get; set; }
        /// <summary>Look FieldName up on every folder level ("L2.Field").</summary>
        [DataMember] public bool UseLevelLookup { get; set; }
        /// <summary>With UseLevelLookup: a level only matches through its own column, not its parents'.</summary>
        [DataMember] public bool ExcludeParentLevelMatches { get; set; }

        public SearchParameter()
        {
            SiteType = HierarchySiteType.Unspecified;
            Occurance = SearchOccurance.Must;
            SearchOp = SearchOperatorType.Equal;
        }

        /// <summary>
        /// Brackets <paramref name="parameters"/> as one group that takes part with <paramref name="occurance"/>:
        /// start marker, the parameters, end marker. No parameters give no group (empty list).
        /// </summary>
        public static List<SearchParameter> CreateGroup(SearchOccurance occurance, List<SearchParameter> parameters)
        {
            var result = new List<SearchParameter>();
            if (parameters == null || parameters.Count == 0)
                return result;

            result.Add(new SearchParameter { Occurance = occurance, SearchOp = SearchOperatorType.SearchOpStart });
            result.AddRange(parameters);
            result.Add(new SearchParameter { Occurance = occurance, SearchOp = SearchOperatorType.SearchOpEnd });
            return result;
        }

        /// <summary>Only documents (item kind "document" in the index); occurance null means Must.</summary>
        public static SearchParameter CreateDocumentFilter(SearchOccurance? occurance = SearchOccurance.Must)
        {
            return CreateItemTypeFilter(ItemType.Document, occurance);
        }

        /// <summary>Only elements / folders (item kind "folder" in the index); occurance null means Must.</summary>
        public static SearchParameter CreateElementFilter(SearchOccurance? occurance = SearchOccurance.Must)
        {
            return CreateItemTypeFilter(ItemType.Folder, occurance);
        }

        private static SearchParameter CreateItemTypeFilter(ItemType itemType, SearchOccurance? occurance)
        {
            return new SearchParameter
            {
                FieldName = ItemLuceneNames.FullTextCommonnamesNew,
                Occurance = occurance ?? SearchOccurance.Must,
                SearchOp = SearchOperatorType.Equal,
                Values = itemType.ToString().ToLowerInvariant(),
                UseLevelLookup = false
            };
        }

        /// <summary>Only items of element format <paramref name="formatId"/>.</summary>
        public static SearchParameter CreateFilterElementFormat(int formatId)
        {
            return new SearchParameter
            {
                FieldName = ItemLuceneNames.Format,
                Occurance = SearchOccurance.Must,
                SearchOp = SearchOperatorType.Equal,
                Values = formatId,
                UseLevelLookup = false
            };
        }

        /// <summary>Document field without value (the caller sets occurance, operator and values).</summary>
        public static List<SearchParameter> CreateDocumentFieldTemplate(DocumentField field, HierarchySiteType siteType)
        {
            return new List<SearchParameter> { new SearchParameter { DocumentField = field, SiteType = siteType } };
        }

        /// <summary>Element field without value (the caller sets occurance, operator and values).</summary>
        public static List<SearchParameter> CreateElementFieldTemplate(ElementField field, HierarchySiteType siteType)
        {
            return new List<SearchParameter> { new SearchParameter { ElementField = field, SiteType = siteType } };
        }

        /// <summary>Mail field without value (the caller sets occurance, operator and values).</summary>
        public static List<SearchParameter> CreateMailFieldTemplate(MailField field)
        {
            return new List<SearchParameter> { new SearchParameter { MailField = field } };
        }

        /// <summary>The document field of <paramref name="siteType"/> must have the attribute's value.</summary>
        public static SearchParameter CreateFilterDocumentFieldValue(DocumentField field, HierarchySiteType siteType, SearchAttribute attribute)
        {
            SearchParameter result = FromAttribute(attribute);
            result.DocumentField = field;
            result.SiteType = siteType;
            return result;
        }

        /// <summary>The (element) index field, on any folder level, must have the attribute's value.</summary>
        public static SearchParameter CreateFilterFieldValue(string fieldName, SearchAttribute attribute)
        {
            SearchParameter result = FromAttribute(attribute);
            result.FieldName = fieldName;
            result.UseLevelLookup = true;
            return result;
        }

        /// <summary>The mail field must have the attribute's value; no site type: any.</summary>
        public static SearchParameter CreateFilterMailFieldValue(MailField field, SearchAttribute attribute, HierarchySiteType? siteType)
        {
            SearchParameter result = FromAttribute(attribute);
            result.MailField = field;
            result.SiteType = siteType ?? HierarchySiteType.Unspecified;
            return result;
        }

        /// <summary>Contextor (facet) click: the document field must equal <paramref name="term"/>.</summary>
        public static List<SearchParameter> CreateContextorFilterDocument(DocumentField field, HierarchySiteType siteType, string term)
        {
            List<SearchParameter> result = CreateDocumentFieldTemplate(field, siteType);
            SetContextorTerm(result, term);
            return result;
        }

        /// <summary>Contextor (facet) click: the element field must equal <paramref name="term"/>.</summary>
        public static List<SearchParameter> CreateContextorFilterElement(ElementField field, HierarchySiteType siteType, string term)
        {
            List<SearchParameter> result = CreateElementFieldTemplate(field, siteType);
            SetContextorTerm(result, term);
            return result;
        }

        /// <summary>Contextor (facet) click: the mail field must equal <paramref name="term"/>.</summary>
        public static List<SearchParameter> CreateContextorFilterMail(MailField field, string term)
        {
            List<SearchParameter> result = CreateMailFieldTemplate(field);
            SetContextorTerm(result, term);
            return result;
        }

        private static void SetContextorTerm(List<SearchParameter> parameters, string term)
        {
            foreach (SearchParameter parameter in parameters)
            {
                parameter.Occurance = SearchOccurance.Must;
                parameter.SearchOp = SearchOperatorType.Equal;
                parameter.Values = term;
            }
        }

        private static SearchParameter FromAttribute(SearchAttribute attribute)
        {
            return new SearchParameter
            {
                Occurance = SearchOccurance.Must,
                SearchOp = SearchOperatorType.Equal,
                Values = attribute?.Value
            };
        }

        public override string ToString()
        {
            return $"FieldName={FieldName}, DocumentField={DocumentField}, ElementField={ElementField}, MailField={MailField}, SiteType={SiteType}, Occurance={Occurance}, SearchOp={SearchOp}, Values={Values}, UseLevelLookup={UseLevelLookup}";
        }
    }
}
