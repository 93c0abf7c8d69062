using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>The value type of a list column (from the repository field's data type).</summary>
    [DataContract]
    public enum DocListPropertyType
    {
        [EnumMember] String = 0,
        [EnumMember] Int = 1,
        [EnumMember] Long = 2,
        [EnumMember] Short = 3,
        [EnumMember] Byte = 4,
        [EnumMember] Bool = 5,
        [EnumMember] Decimal = 6,
        [EnumMember] Float = 7,
        [EnumMember] DateTime = 8,
        [EnumMember] DateTimeOffset = 9,
        [EnumMember] ByteArray = 10,
    }
}
