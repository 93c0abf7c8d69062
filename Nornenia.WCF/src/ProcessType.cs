using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>What <see cref="NorneniaWCF.DocTemplate_CreateOrGet"/> may do when the document has no template yet.</summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.WCF")]
    public enum ProcessType
    {
        /// <summary>Only look the template up; none is created.</summary>
        [EnumMember] Get = 0,
        /// <summary>Look the template up and create it when there is none.</summary>
        [EnumMember] Create = 1,
    }
}
