/*
 * Pairs a folder's rights with a document's rights so both travel together as one data contract,
 * each serialized under its property name.
 */
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace Nornenia.Security
{
    [DataContract]
    public class FolderDocumentRights
    {
        private FolderItemRightList folderItemRightList;
        private DocumentRightList documentRightList;

        /// <summary>
        /// Neither argument is checked, so a null list is stored as given.
        /// </summary>
        public FolderDocumentRights(FolderItemRightList folderItemRightList, DocumentRightList documentRightList)
        {
            this.FolderItemRightList = folderItemRightList;
            this.DocumentRightList = documentRightList;
        }

        [DataMember]
        public FolderItemRightList FolderItemRightList
        {
            get { return this.folderItemRightList; }
            set { this.folderItemRightList = value; }
        }

        [DataMember]
        public DocumentRightList DocumentRightList
        {
            get { return this.documentRightList; }
            set { this.documentRightList = value; }
        }
    }
}
