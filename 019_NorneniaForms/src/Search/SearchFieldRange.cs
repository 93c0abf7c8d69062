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
        LevelLimitation = 3
    }
}
