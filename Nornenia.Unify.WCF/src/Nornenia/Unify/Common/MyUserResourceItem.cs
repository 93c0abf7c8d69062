using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Which list of the user's own resources an entry of IUnifyWcf.GetMyUserResources comes from
    /// (UnifyWcf.GetMyUserResources).
    /// </summary>
    [DataContract]
    public enum MyUserResourceItem
    {
        [EnumMember] Favorites = 0,
        [EnumMember] Subscriptions = 1,
        [EnumMember] Mytasks = 2,
        [EnumMember] Mylocks = 3,
        [EnumMember] Reminders = 4,
        [EnumMember] Sharesownelements = 5,
        [EnumMember] Recents = 6
    }
}
