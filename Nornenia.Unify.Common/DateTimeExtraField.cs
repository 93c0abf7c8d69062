using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>DateTime extra field (DateTimeExField0..) of a hierarchy element or document.</summary>
    [Serializable]
    [DataContract]
    public partial class DateTimeExtraField : HierarchyItemExtraField
    {
        [DataMember]
        public DateTime Value { get; set; }

        public override object GetValue()
        {
            return Value;
        }
    }
}
