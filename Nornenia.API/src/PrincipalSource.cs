using System.Runtime.Serialization;

namespace Nornenia.API
{
	/// <summary>
	/// Values cross the WCF boundary; renaming a member breaks clients.
	/// </summary>
	[DataContract]
	public enum PrincipalSource
	{
		[EnumMember]
		NotSet = 0,

		[EnumMember]
		inPoint = 1,

		[EnumMember]
		AD = 2,

		[EnumMember]
		External = 3,
		// Members below, used by the user module: principals made in the product itself are
		// inPoint, synchronised ones AD; a principal found through its SID history has a number of its own.
		[EnumMember]
		NORNENIA = inPoint,
		[EnumMember]
		Local = inPoint,
		[EnumMember]
		ADSync = AD,
		[EnumMember]
		ADSyncSidHistory = 4,
		// Used by NorneniaWCF: another spelling of NORNENIA.
		[EnumMember]
		NorneNia = inPoint,
		// Used by UnifyWcf: principals of the product itself, from a directory (LDAP/AD),
		// and from a cloud user store (number of its own).
		[EnumMember]
		Internal = inPoint,
		[EnumMember]
		LDAP = AD,
		[EnumMember]
		CloudUserStore = 5
	}
}
