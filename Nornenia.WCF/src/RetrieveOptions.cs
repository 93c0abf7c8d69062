using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>
    /// Options of DocumentRetrieve: RawMode reads the document from the archive in raw mode
    /// (SetArchiveRawMode).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.WCF")]
    public partial class RetrieveOptions
    {
        [DataMember]
        public bool RawMode { get; set; }
    }
}
