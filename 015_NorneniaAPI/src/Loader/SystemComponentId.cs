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
		INPOINT_E		= 4
	}
}
