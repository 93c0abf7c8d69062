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
		External = 3
	}
}
