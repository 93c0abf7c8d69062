using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>
    /// Options a client passes with DocumentCreate/Modify/Copy/Move/RestoreVersion.
    /// RawMode switches the archive to raw mode for the call (SetArchiveRawMode); the explicit
    /// storage scheme and retention go into DocumentArchiveOptions / the archived document.
    /// UnifyWcf (ArchiveOptionsFindForUrl) and inPoint fill the explicit values from the server settings'
    /// archive option that matches the target uri.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.WCF")]
    public partial class ArchiveOptions
    {
        [DataMember]
        public bool RawMode { get; set; }

        /// <summary>0 = the archive's own storage scheme.</summary>
        [DataMember]
        public int ExplicitStorageSchemeId { get; set; }

        /// <summary>null = the archive's own retention.</summary>
        [DataMember]
        public int? ExplicitRetentionTimeMonths { get; set; }
    }
}
