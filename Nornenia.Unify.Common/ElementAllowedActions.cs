/*
 * Five independent flags for a share's rights on a folder and its children. All default to false,
 * so a new instance grants nothing.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>What a share allows on a shared folder (element) and its content.</summary>
    [Serializable]
    [DataContract]
    public partial class ElementAllowedActions
    {
        [DataMember] public bool ReadIsAllowed { get; set; }
        /// <summary>
        /// Creating and deleting children are split by kind, so a share can allow documents but not
        /// subfolders, or the other way round.
        /// </summary>
        [DataMember] public bool CreateNewChildElementIsAllowed { get; set; }
        [DataMember] public bool CreateNewChildDocumentIsAllowed { get; set; }
        [DataMember] public bool DeleteChildElementsIsAllowed { get; set; }
        [DataMember] public bool DeleteChildDocumentsIsAllowed { get; set; }

        public override string ToString() => string.Format("Read: {0}, CreateElement: {1}, CreateDocument: {2}, DeleteElements: {3}, DeleteDocuments: {4}",
            ReadIsAllowed, CreateNewChildElementIsAllowed, CreateNewChildDocumentIsAllowed, DeleteChildElementsIsAllowed, DeleteChildDocumentsIsAllowed);
    }
}
