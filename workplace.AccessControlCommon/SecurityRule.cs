using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace workplace.AccessControlCommon
{
    /// <summary>
    /// A security rule of a repository site or of an element format: its number, name, kind, the ACL
    /// it grants and its conditions.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class SecurityRule
    {
        public SecurityRule()
        {
            Params = new List<SecurityRuleParam>();
        }

        [DataMember]
        public int RuleId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public SecurityRuleType RuleType { get; set; }

        /// <summary>ACL granted when the rule matches; null when the rule has none yet.</summary>
        [DataMember]
        public int? AclId { get; set; }

        [DataMember]
        public int RuleOrder { get; set; }

        [DataMember]
        public List<SecurityRuleParam> Params { get; set; }
    }
}
