/*
 * Describes database columns for inbox views as serializable records. BaseColumn carries the
 * column name, whether the field belongs to the object table, and its FieldType; SortColumn adds a
 * sort direction, and GroupColumn adds a shared caption. Every property is both an XML attribute
 * and a data member, so both serializers carry the same values.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace Nornenia.API.Inbox
{
    [Serializable]
    [DataContract]
    public class BaseColumn
    {
        public BaseColumn() { }

        [DataMember, XmlAttribute]
        public string DBColumnName { get; set; }

        [DataMember, XmlAttribute]
        public bool IsObjectTableField { get; set; }

        [DataMember, XmlAttribute]
        public FieldType FieldType { get; set; }

    }

    [Serializable]
    [DataContract]
    public class SortColumn : BaseColumn
    {
        public SortColumn() { }

        [DataMember, XmlAttribute]
        public ListSortDirection SortOrder { get; set; }
    }

    [Serializable]
    [DataContract]
    public class GroupColumn : BaseColumn
    {
        public GroupColumn() { }

        [DataMember, XmlAttribute]
        public string CommonCaption { get; set; }
    }
}
