/*
 * Converts a DocumentResult and an optional ResultFormat3 into a folder DTO. The folder holds one
 * DocumentItemDTO per result row and, when a format is given, one ItemGridColumnDTO per grid
 * column. Every child draws a fresh ID from NorneniaWCF.nextID and stores this folder's ID as its
 * parent.
 */
using Nornenia.API.Result;
using Nornenia.WCF.DTO.Hierarchy;
using SearchBoxCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.WCF.DTO.Document
{
    [DataContract]
    public class DocumentFolderDTO : INorneniaUri
    {
        #region Properties

        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public long TotalItemCount { get; set; }
        [DataMember]
        public List<DocumentItemDTO> Items { get; set; }
        [DataMember]
        public List<ItemGridColumnDTO> GridColumns { get; set; }
        [DataMember]
        public int[] GroupColumns { get; set; }
        [DataMember]
        public string NorneniaUriText { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentFolderDTO"/> class.
        /// </summary>
        public DocumentFolderDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentFolderDTO"/> class.
        /// </summary>
        /// <param name="origDocumentResult">The orig document result.</param>
        /// <param name="newID">The new identifier.</param>
        public DocumentFolderDTO(DocumentResult origDocumentResult, ResultFormat3 origResultFormat, int newID)
        {
            ID = newID;
            Name = origDocumentResult.DocumentInfo.RepositoryName;
            TotalItemCount = origDocumentResult.TotalRowCount;

            Items = new List<DocumentItemDTO>(origDocumentResult.Documents.Count);
            // Rows are converted before columns, and each row's constructor also draws IDs for its
            // own properties, so IDs interleave. For example, with nextID at 10 and two rows of
            // one property each, the rows get 10 and 12, their properties 11 and 13, and the first
            // grid column 14.
            foreach (DocumentRow drow in origDocumentResult.Documents)
            {
                Items.Add(new DocumentItemDTO(drow, NorneniaWCF.nextID++, ID));
            }

            // Without a format, GridColumns stays null rather than becoming an empty list.
            if( origResultFormat != null )
            {
                GridColumns = new List<ItemGridColumnDTO>(origResultFormat.GridColumns.Count);
                // Cast throws InvalidCastException if any column is not a GridColumn3.
                foreach (GridColumn3 gridColumn in origResultFormat.GridColumns.Cast<GridColumn3>())
                {
                    GridColumns.Add(new ItemGridColumnDTO(gridColumn, NorneniaWCF.nextID++, ID));
                }
            }
        }

        #endregion Constructor        
    }
}
