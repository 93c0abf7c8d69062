using System.IO;
using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    // The doc-template service hands a created document to the client as
    // CreateDocumentResponse.NorneniaFileHandleData.
    public partial class NorneniaFileHandleServer
    {
        /// <summary>
        /// The handle as a client receives it: the data-contract XML of a <see cref="NorneniaFileHandle"/>
        /// with the cache name as Id (the client deserializes it and passes it to FileDownloadPart...).
        /// </summary>
        public byte[] Data
        {
            get
            {
                var serializer = new DataContractSerializer(typeof(NorneniaFileHandle));
                using (var stream = new MemoryStream())
                {
                    serializer.WriteObject(stream, new NorneniaFileHandle { Id = Id });
                    return stream.ToArray();
                }
            }
        }
    }
}
