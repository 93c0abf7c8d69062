/*
 * Extends a workflow reference with grouping and sorting columns for that workflow inside an inbox
 * filter; the two helper methods build column records and append them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Nornenia.DB; using static Nornenia.DB.DBAccess;


namespace Nornenia.API.Inbox
{
    [Serializable]
    [DataContract]
    public class InboxFilterMember : InboxWorkflow
    {
        /// <summary>
        /// Leaves GroupColumns and SortColumns null, so both Add methods need the lists to be
        /// assigned first.
        /// </summary>
        public InboxFilterMember()
        {
            
        }

        public InboxFilterMember(int filterMemberId, string workflowName, string internalId):base(workflowName, internalId)
        {
            FilterMemberId = filterMemberId;
            GroupColumns = new List<GroupColumn>();
            SortColumns = new List<SortColumn>();
        }

        [DataMember, XmlAttribute]
        public int FilterMemberId { get; set; }
        
        [DataMember]
        public List<GroupColumn> GroupColumns { get; set; }

        [DataMember]
        public List<SortColumn> SortColumns { get; set; }

        /// <summary>
        /// Appends at the end, so list order follows call order. Nothing checks for an existing
        /// column with the same name, so repeats are kept.
        /// </summary>
        public void AddGroupColumn(string dbColumnName, FieldType fieldType, bool isObjectTableField, string commonCaption)
        {
            GroupColumns.Add(new GroupColumn() { DBColumnName = dbColumnName, FieldType = fieldType, IsObjectTableField = isObjectTableField, CommonCaption = commonCaption });
        }

        /// <summary>
        /// Works like AddGroupColumn but stores a ListSortDirection instead of a caption.
        /// </summary>
        public void AddSortColumn(string dbColumnName, FieldType fieldType, bool isObjectTableField, ListSortDirection sortOrder)
        {
            SortColumns.Add(new SortColumn() { DBColumnName = dbColumnName, FieldType = fieldType, IsObjectTableField = isObjectTableField, SortOrder = sortOrder });
        }
    }
}
