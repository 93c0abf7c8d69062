using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A date range relative to today, the value of a search attribute of ValueType RelativeDate
    /// (SearchManager resolves it to a from/to pair with Extensions.ResolveRelativeDate). Weeks
    /// start on Monday; "Last" ranges are the previous whole period, "Past" ranges end today.
    /// </summary>
    [DataContract]
    public enum RelativeDate
    {
        [EnumMember] Today = 0,
        [EnumMember] Yesterday = 1,
        [EnumMember] ThisWeek = 2,
        [EnumMember] LastWeek = 3,
        [EnumMember] ThisMonth = 4,
        [EnumMember] LastMonth = 5,
        [EnumMember] ThisYear = 6,
        [EnumMember] LastYear = 7,
        [EnumMember] Past7Days = 8,
        [EnumMember] Past30Days = 9,
        [EnumMember] Past365Days = 10,
    }
}
