/*
 * Contracts for a layout that builds a web control from region sizes and places controls into
 * numbered regions, with name and description metadata.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Nornenia.Common.Pagelets
{
	public interface IPageLayout
	{
		WebControl BuildLayout(string[] regionSizes);
		void AddToRegion(Control control, int regionID);
	}

	public interface IPageLayoutMetadata
	{
		string Name { get; }
		string Description { get;  }
	}
}
