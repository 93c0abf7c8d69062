using System.Runtime.Serialization;

namespace Nornenia.API.Loader
{
	/// <summary>
	///	Defines all site names which are needed by the system itself.<br/>
	/// </summary>
	[DataContract]
	public enum SystemSiteName
	{
		/// <summary>
		/// Unlike the archive units, MAILBOX is the mail site name here.
		/// </summary>
		[EnumMember]
		NotSet,
		
		[EnumMember]
		GLOBAL,
		
		[EnumMember]
		MY,
		
		[EnumMember]
		MAILBOX,

		// The system sites of the hierarchy components (table name prefixes).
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
