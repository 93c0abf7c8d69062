using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// The rights of one user or group on an item, as flags (part 014 UnifyWcf.30.cs
    /// SecurityGetRights/SecuritySetRights; 008 ItemRightDTO, RightsController; helper unify6).
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class ItemRight
    {
        [DataMember] public int UserId { get; set; }
        [DataMember] public int GroupId { get; set; }
        [DataMember] public ItemAllowedRights Rights { get; set; }

        public override string ToString()
        {
            return $"UserId: {UserId}, GroupId: {GroupId}, Rights: {Rights}";
        }
    }
}
