using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>
    /// One content (file) of a NorneniaDocument. Conid is the archive's content id (filled in
    /// after archiving when the caller asks for it); Eid is the archive location the content was
    /// matched by.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.WCF")]
    public partial class NorneniaContent
    {
        [DataMember]
        public string Conid { get; set; }

        [DataMember]
        public short Eid { get; set; }

        [DataMember]
        public NorneniaFile File { get; set; }
    }
}
