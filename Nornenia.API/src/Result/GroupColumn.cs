/*
 * Pairs a column name with a caption string; the only constructor takes both, and each is a
 * serialized data member.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.API.Result
{
    [Serializable]
    [DataContract]
    public class GroupColumn
    {
        public GroupColumn(String columnName, String caption)
        {
            ColumnName = columnName;
            ColumnCaption = caption;
        }

        [DataMember]
        public String ColumnName { get; set; }

        [DataMember]
        public String ColumnCaption { get; set; }
    }
}
