using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    // UnifyWcf.GetDocumentsBySearchUri filters the hits to documents.
    public partial class SearchResultItem
    {
        private Search.ItemType? m_itemType;

        /// <summary>
        /// Kind of the hit. When the search does not set it, a hit with an element type is a folder
        /// and one without is a document.
        /// </summary>
        [DataMember]
        public Search.ItemType ItemType
        {
            get { return m_itemType ?? (ElementType.HasValue ? Search.ItemType.Folder : Search.ItemType.Document); }
            set { m_itemType = value; }
        }
    }
}
