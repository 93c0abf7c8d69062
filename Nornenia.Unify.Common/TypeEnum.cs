using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Data type of a field (element format field, fulltext index field, search value).
    /// Unknown (0) means not set; such a field is treated as text.
    /// </summary>
    [DataContract]
    public enum TypeEnum
    {
        [EnumMember] Unknown = 0,
        [EnumMember] String = 1,
        [EnumMember] Integer = 2,
        [EnumMember] Int = Integer,
        [EnumMember] Decimal = 3,
        [EnumMember] DateTime = 4,
        [EnumMember] Date = 5,
        [EnumMember] Time = 6,
        [EnumMember] Email = 7,
        [EnumMember] GeoPoint = 8,
        [EnumMember] GeoArea = 9,
        [EnumMember] GeoRaster = 10,
    }
}
