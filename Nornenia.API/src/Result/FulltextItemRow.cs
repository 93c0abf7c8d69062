/*
 * Describes one full-text item row as a serializable data contract: its TextUri, access id and
 * parent access ids, table name, breadcrumb, level, deleted flag, indexed count, share ids and
 * column properties.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Diagnostics;

namespace Nornenia.API.Result
{
    [DataContract]
    [DebuggerDisplay("TextUri={TextUri}")]
    public class FulltextItemRow : IRowDescriptionFT
    {
        [DataMember]
        public string TextUri { get; set; }
        [DataMember]
        public string AclId { get; set; }
        [DataMember]
        public string FullTableName { get; set; }
        [DataMember]
        public string BreadCrumb { get; set; }
        [DataMember]
        public int LevelId { get; set; }
        [DataMember]
        public bool Deleted { get; set; }
        [DataMember]
        public List<FulltextColumnValue> Properties { get; set; }
        [DataMember]
        public List<string> ParentAclIds { get; set; }
        [DataMember]
        public int IndexedCount { get; set; }
        [DataMember]
        public List<int> ShareIds { get; set; }
        /// <summary>
        /// FulltextItemResult.Equals reads, sorts and changes these three lists without null
        /// checks, so they start empty, not null.
        /// </summary>
        public FulltextItemRow()
        {
            Properties = new List<FulltextColumnValue>();
            ParentAclIds = new List<string>();
            ShareIds = new List<int>();
        }
    }
}
