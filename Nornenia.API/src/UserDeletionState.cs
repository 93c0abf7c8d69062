using System.Runtime.Serialization;

namespace Nornenia.API
{
	/// <summary>
	/// The user deletion state.<br/>
	/// </summary>
	[DataContract]
	public enum UserDeletionState
	{
		/// <summary>
		/// The user is not deleted.<br/>
		/// </summary>
		[EnumMember]
		Active = 0,

		/// <summary>
		/// The user was deleted by the user.<br/>
		/// </summary>
		[EnumMember]
		Deleted = 1,

		/// <summary>
		/// The user was deleted by an admin.<br/>
		/// </summary>
		[EnumMember]
		DeletedByAdmin = 2,

		/// <summary>
		/// The user is marked for deletion (used by the user module; the number is this project's own).<br/>
		/// </summary>
		[EnumMember]
		Prepared = 3,
		// Used by NorneniaWCF: NotDeleted is Active; Locked (disabled by root) has its own number.
		[EnumMember]
		NotDeleted = Active,
		[EnumMember]
		Locked = 4
	}
}
