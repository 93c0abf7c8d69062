#region

using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace Nornenia.Common
{
	/// <summary>
	/// If Hierarchies are defined in XML in the database, thier are referenced as Nornenia URI.
	/// </summary>
	public interface INorneniaUri
	{
		/// <summary>
		/// Returns the raw string as from the config store/as entered in.
		/// </summary>
		[DataMember]
		string NorneniaUriText { get; set; }
	}
}
