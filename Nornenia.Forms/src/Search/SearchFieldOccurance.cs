using System;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Search
{
    /// <summary>
    /// How a search field joins the query: And/Or join conditions; Mandatory, Should and OnlyOne
    /// weight fulltext clauses.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum SearchFieldOccurance
    {
        [EnumMember]
        Mandatory = 0,
        [EnumMember]
        Should = 1,
        [EnumMember]
        OnlyOne = 2,
        [EnumMember]
        And = 3,
        [EnumMember]
        Or = 4
    }
}
