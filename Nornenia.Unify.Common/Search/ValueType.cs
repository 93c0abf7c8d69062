using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>
    /// How the values of a search parameter are read and compared (string, numbers, dates, exact
    /// strings, geo values ...).
    /// </summary>
    [DataContract]
    public enum ValueType
    {
        [EnumMember] String = 0,
        [EnumMember] Bool = 1,
        [EnumMember] CategoryType = 2,
        [EnumMember] Date = 3,
        [EnumMember] FileSize = 4,
        [EnumMember] Geo = 5,
        [EnumMember] GeoArea = 6,
        [EnumMember] GeoIntersection = 7,
        [EnumMember] GeoPoint = 8,
        [EnumMember] Id = 9,
        [EnumMember] StringArray = 10,
        [EnumMember] DateTime = 11,
        [EnumMember] ValAndExactString = 12,
        [EnumMember] ValAndNumeric = 13,
        [EnumMember] ValAndSortDateTime = 14,
        [EnumMember] ValAndString = 15,
        [EnumMember] Decimal = 16,
        [EnumMember] Integer = 17,
        [EnumMember] @string = 18,
    }
}
