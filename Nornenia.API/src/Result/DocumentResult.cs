using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Nornenia.API.Result
{
    /// <summary>
    /// One page of document rows plus the grid description (grouping, sorting) used to display
    /// them.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("Count={Documents.Count}")]
    public class DocumentResult : IResultGridDescription
    {
        /// <summary>
        /// Gets or sets the document infos.
        /// </summary>
        /// <value>The document infos.</value>
        [DataMember]
        public Dictionary<string, DocumentInfo> DocumentInfos { get; set; }
        /// <summary>
        /// Gets the first document info.
        /// </summary>
        /// <value>The document info.</value>
        public DocumentInfo DocumentInfo
        {
            // Null when the dictionary is empty. With several entries, which one comes first is
            // not defined by the dictionary, so use this only when a single info is expected.
            get { return DocumentInfos.Values.FirstOrDefault(); }
        }
        /// <summary>
        /// Gets or sets the documents.
        /// </summary>
        /// <value>The documents.</value>
        [DataMember]
        public List<DocumentRow> Documents { get; set; }

        /// <summary>
        /// Gets or sets the total row count.
        /// </summary>
        [DataMember]
        [Obsolete("Use 'GetFilteredDocumentCount(string itemTextUri, List<SearchParam> searchParams)' instead")]
        public long TotalRowCount { get; set; }

        /// <summary>
        /// Gets or sets the total number of result pages.
        /// </summary>
        [DataMember]
        public int PageCount { get; set; }

        /// <summary>
        /// Gets or sets more data available flag
        /// </summary>
        [DataMember]
        public bool MoreDataAvailable { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentResult" /> class.
        /// </summary>
        public DocumentResult()
        {
            // Collections start empty so callers can add to them directly. A deserializer may
            // bypass this constructor and leave them null.
            DocumentInfos = new Dictionary<string, DocumentInfo>();
            Documents = new List<DocumentRow>();
            GroupColumns = new List<GroupColumn>();
            SortColumns = new List<SortColumn>();
        }

        #region IResultGridDescription Members

        /// <summary>
        /// Gets or sets the group columns.
        /// </summary>
        /// <value>The group columns.</value>
        [DataMember]
        public List<GroupColumn> GroupColumns { get; set; }

        /// <summary>
        /// Gets or sets the sort columns.
        /// </summary>
        /// <value>The sort columns.</value>
        [DataMember]
        public List<SortColumn> SortColumns { get; set; }

        /// <summary>
        /// Elapsed search time as returned by the service; the unit is not fixed by this type.
        /// </summary>
        [DataMember]
        public double SearchTime { get; set; }

        #endregion
    }
}
