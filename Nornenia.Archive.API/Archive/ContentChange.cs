namespace Nornenia.Archive
{
    /// <summary>
    /// One change to the contents of a document, passed to INorneniaArchive.ChangeDoc.
    /// </summary>
    public partial class ContentChange
    {
        private ContentChange(string conId, ContentSimple content)
        {
            ConId = conId;
            Content = content;
        }

        /// <summary>The content changed.</summary>
        public string ConId { get; private set; }

        /// <summary>The new data of the content.</summary>
        public ContentSimple Content { get; private set; }

        /// <summary>Replaces the file of an existing content by the one set in <paramref name="content"/>.</summary>
        public static ContentChange Modify(string conId, ContentSimple content)
        {
            return new ContentChange(conId, content);
        }
    }
}
