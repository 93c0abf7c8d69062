/*
 * Names the comparison and grouping operators a search field can use; the fields store them as
 * name strings such as "Equal" via ToString.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Search
{
    [Serializable]
    [DataContract(Name = "FormsSearchFieldOperator")]
    public enum SearchFieldOperator
    {
        /// <summary>
        /// Starting at 1 leaves 0 without a name, so a default value of this type matches no
        /// operator.
        /// </summary>
        [EnumMember]
        Equal = 1,
        [EnumMember]
        Like,
        [EnumMember]
        Greater,
        [EnumMember]
        GreaterOrEqual,
        [EnumMember]
        Less,
        [EnumMember]
        LessOrEqual,
        [EnumMember]
        In,
        [EnumMember]
        Between,
        [EnumMember]
        IsNull,
        [EnumMember]
        GroupBegin = 100,
        [EnumMember]
        GroupEnd = 101,
        // Used by the search engine; the numbers are this project's own.
        [EnumMember] DTGT = 102,
        [EnumMember] DTLT = 103,
        [EnumMember] Parantheses_Close = 104,
        [EnumMember] Parantheses_Open = 105
    }
}
