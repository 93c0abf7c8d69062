/*
 * Looks up the element format for a folder, by item URI or by hierarchy element, and yields a URL
 * helper for a folder.
 */
using inPoint.Core.API.Shared;
using Microsoft.AspNetCore.Mvc;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Templates
{
	public interface IFolderTemplateFetcher
	{
		ElementFormat GetElementFormat(string itemUri);
		ElementFormat GetElementFormat(HierarchyElement folder);
		IUrlHelper GetUrl(HierarchyElement folder);
	}
}
