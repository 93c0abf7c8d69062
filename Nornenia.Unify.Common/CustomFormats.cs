using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Display format of a field in an element format (dates with or without time, times, check
    /// boxes, coordinates and geo values). None = plain.
    /// </summary>
    [DataContract]
    public enum CustomFormats
    {
        [EnumMember] None = 0,
        [EnumMember] DateWithTime = 1,
        [EnumMember] OnlyDate = 2,
        [EnumMember] Time = 3,
        [EnumMember] TimeHMS = 4,
        [EnumMember] Checkbox = 5,
        [EnumMember] Coords = 6,
        [EnumMember] CoordsHk = 7,
        [EnumMember] GeoPoint = 8,
        [EnumMember] GeoArea = 9,
        [EnumMember] GeoRaster = 10,
    }
}
