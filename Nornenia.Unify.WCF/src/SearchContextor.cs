using System.Runtime.Serialization;

namespace Nornenia.Unify.WCF
{
    /// <summary>A contextor of the fulltext service as SearchManager hands it on: the property and how often its value occurs.</summary>
    [DataContract]
    public class SearchContextor
    {
        [DataMember] public int CountField { get; set; }
        [DataMember] public FulltextProperty PropertyField { get; set; }
        [DataMember] public string PropertyStringValueField { get; set; }
        public ExtensionDataObject extensionDataField { get; set; }
    }

    /// <summary>A property of the fulltext index (copy of the service's FTProperty, SearchManager.ConvertFulltextProperty).</summary>
    [DataContract]
    public class FulltextProperty
    {
        [DataMember] public string NameField { get; set; }
        [DataMember] public object ValueField { get; set; }
        [DataMember] public string AsStringField { get; set; }
        [DataMember] public workplace.searchboxmodule.NorneniaFTSearchService.FtDataType DataTypeField { get; set; }
        [DataMember] public bool TokenizeField { get; set; }
        [DataMember] public bool ExcludeGlobalSearchField { get; set; }
        public ExtensionDataObject extensionDataField { get; set; }
    }
}
