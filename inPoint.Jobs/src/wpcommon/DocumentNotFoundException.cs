using System;
using Nornenia;

namespace wpcommon
{
    /// <summary>
    /// A document that a workplace call looked up (by EID or item URI) does not exist (any more);
    /// the purge job records such an item as NotFound. It is declared in this project, not in wpcommon's, because
    /// HierarchyModule's HierarchyManager imports wpcommon and Nornenia.Archive together and means
    /// Nornenia.Archive.DocumentNotFoundException there.
    /// </summary>
    [Serializable]
    public partial class DocumentNotFoundException : NorneniaException
    {
        public DocumentNotFoundException()
        {
        }

        public DocumentNotFoundException(string msg) : base(msg)
        {
        }
    }
}
