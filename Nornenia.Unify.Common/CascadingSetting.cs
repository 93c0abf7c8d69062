using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// All rows of one setting name that apply to a scope, most specific first.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class CascadingSetting
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>True when the setting may not be changed by the caller (one row is owned by a user of the hierarchy settings).</summary>
        [DataMember]
        public bool ReadOnly { get; set; }

        [DataMember]
        public List<Setting> Settings { get; set; }
    }
}
