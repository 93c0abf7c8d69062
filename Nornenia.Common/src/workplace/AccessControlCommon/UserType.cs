#region Using

using System;

using Nornenia.API;
using workplace;

#endregion

#pragma warning disable 1591

namespace workplace.AccessControlCommon
{
	#region Enumerations

	/// <summary>
	/// The different type of user entities.
	/// </summary>
	[Serializable]
	public enum UserType { User = 0, Group = 1, Department = 2, PredefinedGroup = 4, PrivateGroup = 7, UserGroup = Group /* used by AccessControlModule: the group kind under its other name */,
		// Members below, used by the user module; the numbers are this project's own.
		Predefined = PredefinedGroup, Tenant = 8, norneniaInternalUser = 9, ldapUser = 10,
		// Members below, used by NorneniaWCF: lower-case spellings of User and Group.
		user = User, group = Group }

	#endregion
}
#pragma warning restore 1591
