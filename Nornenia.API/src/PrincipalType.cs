using System.Runtime.Serialization;

namespace Nornenia.API
{
	/// <summary>
	/// No explicit values, so order defines the numbers; append only.
	/// </summary>
	[DataContract]
	public enum PrincipalType
	{
		[EnumMember]
		NotSet,

		[EnumMember]
		User,

		[EnumMember]
		Group,

		// For the user module's group members: an account is a user.
		[EnumMember]
		Account = User,
	}
}
