using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>
    /// What a client holds for a file kept in the service's file cache between chunked calls
    /// (FileUploadStart/FileUploadPart/FileDownloadPart..., RetrieveAsPdfResult.FileId).
    /// Id is the name of the file in the cache.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.WCF")]
    [KnownType(typeof(NorneniaFileHandleServer))]
    public partial class NorneniaFileHandle
    {
        [DataMember]
        public string Id { get; set; }

        public override string ToString()
        {
            return Id;
        }
    }
}
