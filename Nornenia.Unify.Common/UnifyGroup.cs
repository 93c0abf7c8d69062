using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>A group as the Unify services hand it around. Two groups are equal when their ids are (dictionary keys of share permissions).</summary>
    [Serializable]
    [DataContract]
    public partial class UnifyGroup : IEquatable<UnifyGroup>
    {
        [DataMember] public int ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public Guid Guid { get; set; }
        [DataMember] public int TenantId { get; set; }

        public bool Equals(UnifyGroup other) => !ReferenceEquals(other, null) && other.ID == ID;
        public override bool Equals(object obj) => Equals(obj as UnifyGroup);
        public override int GetHashCode() => ID;
        public override string ToString() => string.Format("UnifyGroup {0} {1} ({2})", ID, Name, DisplayName);
    }
}
