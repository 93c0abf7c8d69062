using System;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Search
{
    [Serializable]
    [DataContract(Name = "FormsSearchFieldOperator")]
    public enum SearchFieldOperator
    {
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
        /// <summary>
        /// Set far apart from the comparison operators; search fields accept both without checking
        /// OperatorsList.
        /// </summary>
        [EnumMember]
        GroupBegin = 100,
        [EnumMember]
        GroupEnd = 101
    }
}
