/*
 * Lists the values a search field's SearchFieldRange can take, as data-contract enum members.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Search
{
    [Serializable]
    [DataContract(Name = "SearchFieldRange")]
    public enum SearchFieldRange
    {
        [EnumMember]
        NotSet = 0,
        [EnumMember]
        Level = 1,
        [EnumMember]
        Hierarchy = 2,
        [EnumMember]
        LevelLimitation = 3,
        // Used by the search engine; the numbers are this project's own.
        [EnumMember] Area = 4,
        [EnumMember] AreaWithLevel = 5,
        [EnumMember] Document = 6,
        [EnumMember] DocumentsBelow = 7,
        [EnumMember] OneSpecificLevel = 8,
        [EnumMember] RecordBelow = 9,
        [EnumMember] SupportRange = 10
    }
}
