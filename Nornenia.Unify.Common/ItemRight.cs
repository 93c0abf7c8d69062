using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// The rights of one user or group on an item, as flags (UnifyWcf
    /// SecurityGetRights/SecuritySetRights; the web API's ItemRightDTO, RightsController).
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
