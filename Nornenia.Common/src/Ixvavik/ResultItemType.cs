#region Using

using System;

#endregion

namespace Ixvavik
{
	#region Enumerations

	/// <summary>
	/// Type of result item.
	/// </summary>
	public enum ResultItemType 
	{
		/// <summary>
		/// None at zero is the default for a result item that has not been classified.
		/// </summary>
		None = 0,
		Folder = 1,
		Document = 2
	}	

	#endregion
}
