/*
 * Contracts for a pagelet (title, content URL, script references to its client box, setup), its
 * name, URI and description metadata, and properties that convert to and from JSON text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Nornenia.Common.Pagelets
{
	public interface IPagelet
	{
		string Title { get; set; }
		string ContentUrl { get; set; }

		string jsGetBoxReference { get; }

		string jsGetBoxClientID { get; }
		PageletSetup PageletSetup { get; set; }	

	}

	public interface IPageletMetadata
	{
		string Name { get; }
		string Uri { get; }
		string Description { get;  }
	}

	public interface IPageletProperties
	{
		string ToJson();
		IPageletProperties FromJson(string json);
	}
}
