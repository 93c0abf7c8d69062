/*
 * Extends the description with the document's contents and ways to find, check for or remove a
 * content, and to make a template.
 */
using System.Collections.Generic;

namespace Nornenia.Archive
{
    /// <summary>
    /// An archived document with its contents.
    /// </summary>
    public partial interface IDocument : IDocumentDescription
    {
        IList<IContent> Contents { get; }
        bool Changed { get; }
        IContent GetContentByID(string conID);
        bool HasContent(ContentType type);
        void DeleteContentByID(string conID);
        IDocument CreateTemplate();
    }
}
