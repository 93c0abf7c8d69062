/*
 * Holds a serializable description of one document's contents, along with grid data for columns,
 * paging, grouping, sorting and search time. The static factory copies the document's identity
 * fields and every content entry from an IDocument into DocContentRow objects. It stamps each row
 * with the document's text Eid. The constructor starts every list empty, and the factory depends
 * on this when it adds rows. The factory never sets the repository, level, hierarchy, page and
 * search-time members, so they keep their defaults.
 */
namespace Nornenia.API.Result
{
    using System.Diagnostics;
    using Archive;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    [DebuggerDisplay("RepositoryName={RepositoryName} Eid={Eid} ContentsCount={Contents.Count}")]
    public class DocContentResult : IDocContentResult, IResultDescription, IResultGridDescription
    {
        #region IDocContentResult Members

        ///<summary>
        ///The id of the Document
        /// </summary>
        [DataMember]
        public string DocId { get; set; }

        ///<summary>
        ///The Eid of the Document
        /// </summary>
        [DataMember]
        public string Eid { get; set; }

        ///<summary>
        ///The document version
        /// </summary>
        [DataMember]
        public int Version { get; set; }

        ///<summary>
        ///The check-out status of the document.
        /// </summary>
        [DataMember]
        public CheckOutStatus CheckOutStatus { get; set; }

        ///<summary>
        ///The content objects
        /// </summary>        
        [DataMember]
        public List<DocContentRow> Contents { get; set; }

        ///<summary>
        ///The repository id of the document
        /// </summary>
        [DataMember]
        public int RepositoryId { get; set; }

        ///<summary>
        ///The repository name 
        /// </summary>
        [DataMember]
        public string RepositoryName { get; set; }

        ///<summary>
        ///The document parent id
        /// </summary>
        [DataMember]
        public int LevelId { get; set; }

        ///<summary>
        ///The hierarchy id
        /// </summary>
        [DataMember]
        public int HierarchyId { get; set; }
        #endregion

        /// <summary>
        /// ctor
        /// </summary>
        public DocContentResult()
        {
            // All four lists start empty, so callers and the factory can call Add on a new result
            // without checking for null.
            Contents = new List<DocContentRow>();
            GroupColumns = new List<GroupColumn>();
            SortColumns = new List<SortColumn>();
            ColumnInfos = new List<ColumnInfo>();
        }

        /// <summary>
        /// Creates document content result based on document.
        /// </summary>
        /// <param name="document">source document</param>
        /// <returns>result with contents same as in document</returns>
        public static DocContentResult CreateDocContentResult(IDocument document)
        {
            // A null document yields this bare result: empty lists, null strings and zero numbers,
            // never a null return.
            DocContentResult result = new DocContentResult();
            if (document != null)
            {
                // The object initializer runs the parameterless constructor, so this instance also
                // gets fresh empty lists and the earlier instance is discarded. TotalRowCount
                // comes from document.ContentCount, not from counting the rows added below.
                result = new DocContentResult
                {
                    DocId = document.DocID,
                    Eid = document.Eid.TextEid,
                    Version = document.Version,
                    TotalRowCount = document.ContentCount,
                    CheckOutStatus = document.CheckOutStatus
                };
                // Adds one row per content entry, in the order the document enumerates them.
                foreach (var content in document.Contents)
                {
                    DocContentRow contentRow = new DocContentRow
                    {
                        Action = content.Action,
                        ActionParam = content.ActionParam,
                        ColdformFile = content.ColdformFile,
                        ConId = content.ConId,
                        ContentType = content.ContentType,
                        CreationDate = content.CreationDate,
                        Creator = content.Creator,
                        EformType = content.EformType,
                        ExtensionCount = content.ExtensionCount,
                        Extensions = content.Extensions,
                        File = content.File,
                        Changed = content.Changed,
                        LastModifiedDate = content.LastModifiedDate,
                        LastModifiedMachine = content.LastModifiedMachine,
                        LastModifiedUser = content.LastModifiedUser,
                        OcrReference = content.OcrReference,
                        Order = content.Order,
                        UserProps = content.UserProps,
                        Version = content.Version,
                    };
                    // Every row carries the parent document's Eid, so a row still identifies its
                    // document when it is read apart from this result.
                    contentRow.Eid = document.Eid.TextEid;
                    result.Contents.Add(contentRow);
                }
            }

            return result;
        }

        #region IResultGridDescription Members

        #region IRowColumnCollection Members


        /// <summary>
        /// Starts empty, and the factory leaves it empty.
        /// </summary>
        [DataMember]
        public List<ColumnInfo> ColumnInfos { get; set; }
        #endregion

        #region IPaging Members


        [DataMember]
        public long TotalRowCount { get; set; }

        /// <summary>
        /// The factory does not set this, so it stays 0 unless a caller sets it.
        /// </summary>
        [DataMember]
        public int PageCount { get; set; }

        /// <summary>
        /// The factory does not set this, so it stays false unless a caller sets it.
        /// </summary>
        [DataMember]
        public bool MoreDataAvailable { get; set; }
        #endregion

        #region IGroupingParams Members
        /// <summary>
        /// Starts empty, and the factory adds no grouping.
        /// </summary>
        [DataMember]
        public List<GroupColumn> GroupColumns { get; set; }
        #endregion

        #region ISortingParams Members

        /// <summary>
        /// Starts empty, and the factory adds no sorting.
        /// </summary>
        [DataMember]
        public List<SortColumn> SortColumns { get; set; }
        #endregion



        #region ISearchInfo Members

        /// <summary>
        /// Stays 0 unless a caller records the search time after building the result.
        /// </summary>
        [DataMember]
        public double SearchTime { get; set; }

        #endregion
        #endregion
    }
}
