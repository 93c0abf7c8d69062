using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    // UnifyWcf sets it from the principal source.
    public partial class UnifyUser
    {
        /// <summary>Where the user comes from; NotSet for other principal sources.</summary>
        [DataMember] public UnifyUserType Type { get; set; }
    }
}
