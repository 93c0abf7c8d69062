namespace Nornenia.Unify.Common
{
    // UnifyWcf skips links whose target is a file or an attachment.
    public sealed partial class ItemLinkEnd
    {
        private Search.ItemType? itemType;

        /// <summary>
        /// The kind of item this end names: unless set, a document for an end with an EID, a folder otherwise
        /// (link ends are archive folders and documents; File and Attachment only when set so).
        /// </summary>
        public Search.ItemType ItemType
        {
            get { return itemType ?? (string.IsNullOrEmpty(Eid) ? Search.ItemType.Folder : Search.ItemType.Document); }
            set { itemType = value; }
        }
    }
}
