/*
 * Two serializable flags for what a share allows on one document. Both default to false, so a new
 * instance allows nothing.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>What a share allows on a shared document.</summary>
    [Serializable]
    [DataContract]
    public partial class DocumentAllowedActions
    {
        [DataMember] public bool ReadIsAllowed { get; set; }
        [DataMember] public bool ModifyDocumentIsAllowed { get; set; }

        /// <summary>
        /// The log text lists both flags, for example "Read: True, Modify: False".
        /// </summary>
        public override string ToString() => string.Format("Read: {0}, Modify: {1}", ReadIsAllowed, ModifyDocumentIsAllowed);
    }
}
