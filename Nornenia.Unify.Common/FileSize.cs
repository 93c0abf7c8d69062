using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Size band of a FileSize search attribute. The Unify service's SearchManager turns it into a size range:
    /// Empty 0, Tiny up to 10 KB, Small 10-100 KB, Medium 100 KB-1 MB, Large 1-16 MB, Huge 16-128 MB,
    /// Gigantic above 128 MB (the name says 128k; the range used is 128 MB).
    /// </summary>
    [DataContract]
    public enum FileSize
    {
        [EnumMember] Empty = 0,
        [EnumMember] Tiny_less_10k = 1,
        [EnumMember] Small_10_100k = 2,
        [EnumMember] Medium_100k_1Mb = 3,
        [EnumMember] Large_1Mb_16Mb = 4,
        [EnumMember] Huge_16Mb_128Mb = 5,
        [EnumMember] Gigantic_greater_128k = 6,
    }
}
