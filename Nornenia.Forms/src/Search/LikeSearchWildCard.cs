/*
 * Where a Like search places wildcards; Back is the zero member, so it is the default.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Search
{
    [Serializable]
    [DataContract(Name = "LikeSearchWildCard")]
    public enum LikeSearchWildCard
    {
        [EnumMember]
        Back,
        [EnumMember]
        Front,
        [EnumMember]
        None,
        [EnumMember]
        Both
    }
}
