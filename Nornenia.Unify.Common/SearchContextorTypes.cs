using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>A suggestion of the fulltext search (did-you-mean, search-as-you-type, ontology): text, hits and score.</summary>
    [DataContract]
    public partial class SearchSuggestion
    {
        [DataMember] public string Text { get; set; }
        [DataMember] public int Count { get; set; }
        [DataMember] public double Score { get; set; }

        public override string ToString()
        {
            return $"Text={Text}, Count={Count}, Score={Score}";
        }
    }

    /// <summary>
    /// Which index field a contextor (facet) search counts values of: a document, element or mail
    /// field (on a site type), or a plain index field name, optionally looked up per level.
    /// </summary>
    [DataContract]
    public partial class ContextorPropertyDescriptor
    {
        [DataMember] public string FieldName { get; set; }
        [DataMember] public DocumentField? DocField { get; set; }
        [DataMember] public ElementField? ElementField { get; set; }
        [DataMember] public MailField? MailField { get; set; }
        /// <summary>
        /// Site type whose columns / folder tables the field is looked up in. Unset (the default, for a
        /// descriptor that names none) looks the field up in the folder tables of all employee sites.
        /// </summary>
        [DataMember] public HierarchySiteType SiteType { get; set; } = HierarchySiteType.Unset;
        [DataMember] public bool UseLevelLookup { get; set; }

        public override string ToString()
        {
            return $"FieldName={FieldName}, DocField={DocField}, ElementField={ElementField}, MailField={MailField}, SiteType={SiteType}, UseLevelLookup={UseLevelLookup}";
        }
    }

    /// <summary>The values of one index field that a contextor search found, with their counts.</summary>
    [DataContract]
    public partial class SearchContextorResult
    {
        [DataMember] public string FieldName { get; set; }
        [DataMember] public List<SearchContextorResultValues> ContextorValues { get; set; } = new List<SearchContextorResultValues>();

        public override string ToString()
        {
            return $"FieldName={FieldName}, ContextorValues={ContextorValues?.Count}";
        }
    }

    /// <summary>One value of a contextor field and how many hits carry it.</summary>
    [DataContract]
    public partial class SearchContextorResultValues : IExtensibleDataObject
    {
        [DataMember] public object Value { get; set; }
        [DataMember] public int Count { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }

        public override string ToString()
        {
            return $"Value={Value}, Count={Count}";
        }
    }

    /// <summary>A value of a category facet as the client shows it: the value, its count and the category.</summary>
    [DataContract]
    public partial class SearchContextorResultValueViewModel
    {
        public SearchContextorResultValueViewModel()
        {
        }

        public SearchContextorResultValueViewModel(SearchContextorResultValues value, string category)
        {
            Value = value?.Value;
            Count = value?.Count ?? 0;
            Category = category;
        }

        [DataMember] public object Value { get; set; }
        [DataMember] public int Count { get; set; }
        [DataMember] public string Category { get; set; }

        public override string ToString()
        {
            return $"Category={Category}, Value={Value}, Count={Count}";
        }
    }

    /// <summary>The facet values of one category (IUnifyWcf.GetCategoryContextor(s)).</summary>
    [DataContract]
    public partial class ContextorResult
    {
        [DataMember] public string Category { get; set; }
        [DataMember] public List<SearchContextorResultValueViewModel> Values { get; set; } = new List<SearchContextorResultValueViewModel>();

        public override string ToString()
        {
            return $"Category={Category}, Values={Values?.Count}";
        }
    }
}
