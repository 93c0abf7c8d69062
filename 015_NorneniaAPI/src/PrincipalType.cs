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
	}
}
