/*
 * Defines two serializable enums for a search clause: how the clause occurs in the query, and
 * which comparison or grouping operator it applies.
 */
using System;
using Nornenia.API;
using System.Runtime.Serialization;

namespace Nornenia.FTSearch.API
{
    [DataContract(Name = "SearchOccurance")]
    [Serializable]
    public enum SearchOccurance
    {
        /// <summary>
        /// Numbering starts at 1, so an unset field holding 0 matches no named member.
        /// </summary>
        [EnumMember]
        Must = 1,
        [EnumMember]
        Should = 2,
        [EnumMember]
        MustNot = 3
    }

    [DataContract(Name = "SearchOperator")]
    [Serializable]
    public enum SearchOperator
    {
        [EnumMember]
        Equal = 1,
        [EnumMember]
        Like = 2,
        [EnumMember]
        Greater = 3,
        [EnumMember]
        GreaterOrEqual = 4,
        [EnumMember]
        Less = 5,
        [EnumMember]
        LessOrEqual = 6,
        [EnumMember]
        In = 7,
        [EnumMember]
        Between = 8,
        /// <summary>
        /// These two mark the start and end of a group rather than a comparison, and sit at 100 and
        /// 101, apart from the operators 1 to 8.
        /// </summary>
        [EnumMember]
        GroupBegin = 100,
        [EnumMember]
        GroupEnd = 101
    }
}
