using System;
using System.Runtime.Serialization;

namespace workplace.AccessControlCommon
{
    /// <summary>
    /// Kind of a repository security rule (stored as a number in the rule table's ruleobjecttype /
    /// aclobjecttype columns and in the definition rows). ANY marks a rule whose kind is still open:
    /// its first parameter decides it. Undefined is what a client sends when it does not know the kind.
    /// The numbers are this project's own; keep them stable once data is stored.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum SecurityRuleType
    {
        [EnumMember] Undefined = -1,
        [EnumMember] ANY = 0,
        /// <summary>Exception to the permissions of the site (the default kind of an item rule).</summary>
        [EnumMember] ExceptionOnPermissions = 1,
        [EnumMember] PrimaryRecord = 2,
        [EnumMember] Record = 3,
        [EnumMember] StorageFolder = 4,
        [EnumMember] GroupMembership = 5,
        /// <summary>A rule whose conditions name users; its ACL is of that kind too.</summary>
        [EnumMember] SECURIY_RULE_WITH_USERS = 6,
        /// <summary>The rule carrying the ACL that is passed up/down with the rules; kept last in rule order.</summary>
        [EnumMember] ACL_WITH_RULES = 7,
        /// <summary>The rule holding the current ACL of the site or format, made before the first other rule.</summary>
        [EnumMember] CurrentAcl = 8
    }
}
