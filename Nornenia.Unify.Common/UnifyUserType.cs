using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>Where a Unify user comes from (UnifyUser.Type): the product itself, a directory (LDAP/AD) or a cloud user store.</summary>
    [DataContract]
    public enum UnifyUserType
    {
        [EnumMember] NotSet = 0,
        [EnumMember] Internal = 1,
        [EnumMember] LDAP = 2,
        [EnumMember] CloudAD = 3
    }
}
