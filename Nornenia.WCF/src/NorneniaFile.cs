using System.IO;
using System.Runtime.Serialization;
using Nornenia.Archive;

namespace Nornenia.WCF
{
    /// <summary>
    /// The file of a NorneniaContent: what to do with it (Action), its name and MD5, and where the
    /// bytes are (ExternalId: inline stream or size of the stored file).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.WCF")]
    public partial class NorneniaFile
    {
        public enum ActionFlag
        {
            None,
            Add,
            Update,
            Delete
        }

        [DataMember]
        public ActionFlag Action { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public Md5Value CheckSum { get; set; }

        [DataMember]
        public NorneniaFileInfo ExternalId { get; set; }

        [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.WCF")]
        public partial class NorneniaFileInfo
        {
            [DataMember]
            public long Size { get; set; }

            /// <summary>File bytes sent along with the call (not serialized; server-side use).</summary>
            public Stream InlineData { get; set; }
        }
    }
}
