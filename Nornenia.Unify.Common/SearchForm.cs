using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A search form of the Unify client (IUnifyWcf.GetSearchForm; stored as XML in IP_SEARCH_FORM.DATA):
    /// its header, the search context it belongs to ("Standard", "Spezial", "Shared" ...), the item it
    /// searches in, and its fields.
    /// </summary>
    [DataContract]
    [XmlRoot("SearchForm")]
    public partial class SearchForm
    {
        [DataMember] public string Header { get; set; }
        [DataMember] public string SearchContextForm { get; set; }
        [DataMember] public string ItemURI { get; set; }
        [DataMember] public List<SearchFormAttribute> Attributes { get; set; } = new List<SearchFormAttribute>();

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(SearchForm));

        /// <summary>Reads a form from its stored XML; broken XML throws (the reader logs and skips such a form).</summary>
        public static SearchForm FromXml(string xml)
        {
            using (StringReader reader = new StringReader(xml ?? string.Empty))
            {
                return (SearchForm)Serializer.Deserialize(reader);
            }
        }

        /// <summary>The XML the form is stored as.</summary>
        public string ToXml()
        {
            using (StringWriter writer = new StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        public override string ToString()
        {
            return $"Header={Header}, SearchContextForm={SearchContextForm}, ItemURI={ItemURI}, Attributes={Attributes?.Count}";
        }
    }

    /// <summary>One field of a search form: a form field (by common name) or a search attribute.</summary>
    [DataContract]
    public partial class SearchFormAttribute
    {
        [DataMember] public string FieldCommonName { get; set; }
        [DataMember] public SearchFormFieldTypeEnum FieldType { get; set; }
        [DataMember] public SearchFormAttributeType SearchFormAttributeType { get; set; }
        [DataMember] public SearchFormFieldDisplayTypeEnum DefaultDisplayType { get; set; }

        public override string ToString()
        {
            return $"FieldCommonName={FieldCommonName}, FieldType={FieldType}, SearchFormAttributeType={SearchFormAttributeType}, DefaultDisplayType={DefaultDisplayType}";
        }
    }

    /// <summary>Kind of value a search form field takes.</summary>
    [DataContract]
    public enum SearchFormFieldTypeEnum
    {
        [EnumMember] String = 0,
        [EnumMember] Value = 1,
        [EnumMember] Date = 2,
        [EnumMember] Table = 3,
    }

    /// <summary>Whether a search form entry is a form field or a search attribute.</summary>
    [DataContract]
    public enum SearchFormAttributeType
    {
        [EnumMember] Field = 0,
        [EnumMember] Attribute = 1,
    }

    /// <summary>A stored search form of the tenant (IUnifyWcf.ListSearchFormInfos): id, header and the form.</summary>
    [DataContract]
    public partial class SearchFormInfo
    {
        [DataMember] public int FormID { get; set; }
        [DataMember] public string Header { get; set; }
        [DataMember] public SearchForm Form { get; set; }

        public override string ToString()
        {
            return $"FormID={FormID}, Header={Header}";
        }
    }
}
