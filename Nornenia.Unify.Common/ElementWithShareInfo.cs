/*
 * Pairs a folder element with its share in one serializable result.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>A shared folder (element) together with its share.</summary>
    [Serializable]
    [DataContract]
    public partial class ElementWithShareInfo
    {
        [DataMember] public HierarchyElement Element { get; set; }
        [DataMember] public ElementShareInfo ShareInfo { get; set; }

        /// <summary>
        /// Each part supplies its text through its own ToString. A null part prints as empty text.
        /// </summary>
        public override string ToString() => string.Format("{0} shared as {1}", Element, ShareInfo);
    }
}
