using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Value type of a search attribute as the older search calls send it (string, integer, e-mail,
    /// date, date and time, binary data, the relative and from-dates, radio choices, file sizes).
    /// Unknown (0) is not set. See also <see cref="Search.ValueType"/> for the value types of search
    /// parameters.
    /// </summary>
    [DataContract]
    public enum ValueType
    {
        [EnumMember] Unknown = 0,
        [EnumMember] ValueTypeString = 1,
        [EnumMember] ValueTypeInt = 2,
        [EnumMember] ValueTypeInteger = 3,
        [EnumMember] ValueTypeEmail = 4,
        [EnumMember] ValueTypeDate = 5,
        [EnumMember] ValueTypeDateTime = 6,
        [EnumMember] DateTime = 7,
        [EnumMember] BinaryData = 8,
        [EnumMember] RelativeDate = 9,
        [EnumMember] FromDate = 10,
        [EnumMember] Radio = 11,
        [EnumMember] FileSize = 12,
    }
}
