using System.Runtime.Serialization;
using Nornenia.API;

namespace Nornenia.WCF
{
    /// <summary>
    /// Request of <see cref="NorneniaWCF.DocTemplate_CreateOrGet"/>: the template of a document (by the
    /// document's item uri) for a tenant, created when missing if <see cref="ProcessType"/> is Create
    /// (UnifyWcf.DocTemplate_CreateOrGet builds it).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.WCF")]
    public partial class DocTemplateCreateOrGetRequestFull
    {
        /// <summary>Who asks (item uri of the caller's access token; null when it names none).</summary>
        [DataMember] public ItemURI User { get; set; }

        /// <summary>Item uri (or link) of the document that is (or becomes) the template.</summary>
        [DataMember] public ItemURI DocumentId { get; set; }

        [DataMember] public int TenantId { get; set; }

        [DataMember] public ProcessType ProcessType { get; set; }

        public override string ToString()
        {
            return "User=" + (string)User + ", DocumentId=" + (string)DocumentId + ", TenantId=" + TenantId + ", ProcessType=" + ProcessType;
        }
    }
}
