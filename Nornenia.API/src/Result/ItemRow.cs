/*
 * One result row: its primary key parts, its column values keyed by name, its URIs and its ACL
 * data. The constructor starts the dictionary and both lists empty. Two properties are computed
 * from other state on every read and ignore assigned values: PrimaryKeyValue and PropertiesList.
 */
namespace Nornenia.API.Result
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    [DebuggerDisplay("PK={PrimaryKeyValue} Uri={TextUri}")]
    public partial class ItemRow : IItemRow, IRowDescription
    {
        public ItemRow()
        {
            Properties = new Dictionary<string, ColumnValue>();
            ItemUris = new List<string>();
            PrimaryKeys = new List<NameValue>();
        }

        [DataMember]
        public string HierarchyName { get; set; }

        [DataMember]
        public string PrimaryKeyValue
        {
            get
            {
                // Capacity is the key count, not the text length. Values are joined with no
                // separator, so keys ("12","3") and ("1","23") both give "123", and no keys give
                // an empty string.
                var sb = new StringBuilder(PrimaryKeys.Count);
                foreach (var key in PrimaryKeys)
                {
                    sb.Append(key.Value);
                }
                return sb.ToString();
            }
            // Assigned values are dropped, so after deserialization the value comes again from
            // PrimaryKeys.
            internal set { } // to allow serialization
        }

        [DataMember]
        public List<NameValue> PrimaryKeys { get; set; }

        [DataMember]
        public string NodeColumnName { get; set; }

        [DataMember]
        public List<string> ItemUris { get; set; }

        [DataMember]
        public string TextUri { get; set; }

        [DataMember]
        public int AclId { get; set; }

        [DataMember]
        public bool ExplicitAcl { get; set; }

        [DataMember]
        public Dictionary<string, ColumnValue> Properties { get; set; }
        /// <summary>
        /// Each read builds a new list from the dictionary values, so adding to it does not change
        /// Properties.
        /// </summary>
        [DataMember]
        public List<ColumnValue> PropertiesList { get { return Properties.Values.ToList(); } internal set { } } // to allow serialization
    }
}
