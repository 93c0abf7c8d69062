using System;

namespace Nornenia
{
	/// <summary>
	/// Attribute for giving release name to build
	/// </summary>
	[AttributeUsage( AttributeTargets.Assembly )]
	public class ReleaseName : Attribute
	{
		/// <summary>
		/// Name is stored as given; null or empty is not rejected here.
		/// </summary>
		public ReleaseName( string name )
		{
			// Private setter keeps Name fixed after the attribute is constructed.
			Name = name;
		}

		// Public propertes
		public string Name { get; private set; }
	}
}
