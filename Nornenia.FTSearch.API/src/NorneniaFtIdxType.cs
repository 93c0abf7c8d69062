using System.Runtime.Serialization;

namespace Nornenia.FTSearch.API
{
    /// <summary>
    /// The field index type.
    /// </summary>
    [DataContract(Name = "NorneniaFtIdxType")]
    [System.Serializable()]
    [System.Flags]
    public enum NorneniaFtIdxType
    {
        /// <summary>
        /// Preset value.
        /// </summary>
        [EnumMember]
        NotSet = 0,
        /// <summary>
        /// Combined where both md and body data are with the same doc id.
        /// </summary>
        [EnumMember]
        COMBINED = 1,
        /// <summary>
        /// Meta data only, where no body data avaliable.
        /// </summary>
        [EnumMember]
        MD = 2,
        /// <summary>
        /// Body data only, where no meta data presented.
        /// </summary>
        [EnumMember]
        BODY = 4,
        /// <summary>
        /// Level data only, without anything else.
        /// </summary>
		[EnumMember]
        LEVEL = 8,
        /// <summary>
        /// NORNENIA_SYSTEM Info, this will be mapped into NORNENIA System Info in sptaberecord.
        /// </summary>
        [EnumMember]
        NORNENIA_SYS_INFO = 100,
    }
}
