using System;
using System.Runtime.Serialization;
using Nornenia.Forms.Search;

namespace workplace.AccessControlCommon
{
    /// <summary>
    /// One condition of a security rule: column, operator (optionally negated), how it joins the
    /// other conditions, and the value it compares with (a string, a DateTime or a number).
    /// Stored as one row of the rule definition table.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class SecurityRuleParam
    {
        /// <summary>Column the condition tests.</summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>Kind of rule this condition belongs to; all conditions of a rule have the same kind.</summary>
        [DataMember]
        public SecurityRuleType RuleParamType { get; set; }

        [DataMember]
        public SearchOperator SearchOp { get; set; }

        [DataMember]
        public bool UseNotOperator { get; set; }

        [DataMember]
        public SearchFieldOccurance Occurance { get; set; }

        /// <summary>The compared value: string, DateTime or a number.</summary>
        [DataMember]
        public object Values { get; set; }
    }
}
