using System.Runtime.Serialization;

namespace Nornenia.API.Loader
{
	/// <summary>
	///	Defines all archive unit names which are needed by the system itself.<br/>
	/// </summary>
	[DataContract]
	public enum SystemArchiveUnitName
	{
		/// <summary>
		/// NotSet comes first and so maps to the default value.
		/// </summary>
		[EnumMember]
		NotSet,

		[EnumMember]
		GLOBAL,

		[EnumMember]
		MY,

		[EnumMember]
		MAIL,

		[EnumMember]
		SYSAU,

		// The system archive units of the hierarchy components (table name prefixes).
		[EnumMember]
		ArchiveSite,
		[EnumMember]
		Data,
		[EnumMember]
		Propagation,
		[EnumMember]
		Security,
	}
}
