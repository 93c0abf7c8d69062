/*
 * Names the field data types for the data contract, with explicit out-of-order values that any
 * integer cast must match exactly.
 */
using System.Runtime.Serialization;

namespace Nornenia.FTSearch.API
{
    [DataContract]
    public enum FtDataType
    {
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        Boolean = 3,
        [EnumMember]
        String = 16,
        [EnumMember]
        Int64 = 12,
        [EnumMember]
        DateTime = 6,
        [EnumMember]
        Double = 8
    }
}
