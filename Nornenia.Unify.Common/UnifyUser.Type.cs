using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    // Added for part 014 (UnifyWcf.17.cs sets it from the principal source).
    public partial class UnifyUser
    {
        /// <summary>Where the user comes from; NotSet for other principal sources.</summary>
        [DataMember] public UnifyUserType Type { get; set; }
    }
}
