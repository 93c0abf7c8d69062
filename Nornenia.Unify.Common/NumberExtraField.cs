using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>Number extra field (NumberExField0..) of a hierarchy element or document.</summary>
    [Serializable]
    [DataContract]
    public partial class NumberExtraField : HierarchyItemExtraField
    {
        [DataMember]
        public decimal Value { get; set; }

        public override object GetValue()
        {
            return Value;
        }
    }
}
