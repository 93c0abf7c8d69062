/*
 * Pairs a document with its share in one serializable result.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>A shared document together with its share.</summary>
    [Serializable]
    [DataContract]
    public partial class DocumentWithShareInfo
    {
        [DataMember] public HierarchyDocument Document { get; set; }
        [DataMember] public DocumentShareInfo ShareInfo { get; set; }

        /// <summary>
        /// Each part supplies its text through its own ToString. A null part prints as empty text.
        /// </summary>
        public override string ToString() => string.Format("{0} shared as {1}", Document, ShareInfo);
    }
}
