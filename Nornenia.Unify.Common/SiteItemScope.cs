using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// The role of a personal site item (SiteItem.Scope; UnifyWcf names the values as Nornenia.API.Scope.MySite /
    /// .Upload): the user's MySite area or the area personal folders are created in. None (0) for plain sites.
    /// </summary>
    [DataContract]
    public enum SiteItemScope
    {
        [EnumMember] None = 0,
        [EnumMember] MySite = 1,
        [EnumMember] Upload = 2,
    }
}
