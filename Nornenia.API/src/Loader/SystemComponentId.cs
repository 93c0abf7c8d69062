using System;

namespace Nornenia.API.Loader
{
	/// <summary>
	/// Defines all kind of known components<br/>
	/// </summary>
	[Serializable()]
	public enum SystemComponentId
	{
		/// <summary>
		/// 0 is NotSet, so an unset value is never read as a component.
		/// </summary>
		NotSet			= 0,

		INPOINT_COMMON	= 1,
		INPOINT_G		= 2,
		INPOINT_P		= 3,
		INPOINT_E		= 4,

		// The system components that loader component ids name.
		Unknown = -1,
		Hierarchy = 5,
		HierarchyArchive = 6,
		HierarchyData = 7,
		HierarchyPropagation = 8,
		HierarchySecurity = 9,
		RepositoryFolder = 10,
		Archive = 11,
		TenantArchive = 12,
		SysSernId = 13
	}
}
