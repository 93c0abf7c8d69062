using System;

namespace workplace
{
	/// <summary>
	/// Enum type for specifying a component type
	/// </summary>
	public enum ComponentType
	{
		/// <summary>
		/// None is the default value, 0, for an unset component type.
		/// </summary>
		None,
		Hierarchy,
		Repository,
		Group,
		Department,
		MasterForm,
		QueryForm,
		HierarchyLevel,
		ACL,
		WFDefinition
	}
}
