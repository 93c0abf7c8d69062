/*
 * Looks up element formats through the WCF service and keeps them for the life of one fetcher,
 * keyed both by format id and by item URI. It hands out a URL helper only when the client asked
 * for hypermedia. Both lookup overloads pass the service result through SetFormatCaches, so a
 * format fetched by one key also fills the other key's cache.
 */
using System;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;

namespace inPoint.Core.API.Templates
{
	public partial class FolderTemplateFetcher : IFolderTemplateFetcher
	{
		private readonly IUnifyWcf _unifyWCF;
		/// <summary>
		/// Keyed by ElementFormat.Id, not by the item that asked for it.
		/// </summary>
		private readonly Dictionary<int, ElementFormat> _elementFormatCache;
		private readonly Dictionary<string, ElementFormat> _elementFormatByItemUriCache;
		private readonly IUrlHelper _urlHelper;

		public FolderTemplateFetcher(IUnifyWcf unifyWCF, IUrlHelper url, string acceptHeader)
		{
			_unifyWCF = unifyWCF ?? throw new ArgumentNullException(nameof(unifyWCF));
			_elementFormatCache = new Dictionary<int, ElementFormat>();
			_elementFormatByItemUriCache = new Dictionary<string, ElementFormat>();
			// Null unless the Accept header carries the Hateoas suffix, checked once here for the
			// fetcher's whole life.
			_urlHelper = Core.API.Shared.Hateoas.HasHateoasSuffix(acceptHeader) ? url : null;
		}

		public ElementFormat GetElementFormat(string itemUri)
		{
			// Null or empty URIs return null and reach neither the cache nor the service.
			if (string.IsNullOrEmpty(itemUri))
			{
				return null;
			}

			if (_elementFormatByItemUriCache.TryGetValue(itemUri, out ElementFormat elementFormat))
			{
				return elementFormat;
			}

			var elementFormatByItemUri = _unifyWCF.GetElementFormatByItemUri(itemUri);

			return SetFormatCaches(itemUri, elementFormatByItemUri);
		}

		public ElementFormat GetElementFormat(HierarchyElement folder)
		{
			if (null == folder)
			{
				return null;
			}

			if (_elementFormatCache.TryGetValue(folder.FormatId, out ElementFormat elementFormat))
			{
				return elementFormat;
			}

			var format = _unifyWCF.GetElementFormat(folder.FormatId);

			// Also caches under the folder's ItemUri, so a later GetElementFormat(itemUri) for the
			// same item is served from memory.
			return SetFormatCaches(folder.ItemUri, format);
		}

		/// <summary>
		/// Assigns by indexer, so an existing entry is overwritten and the latest fetched format
		/// wins for both keys.
		/// </summary>
		private ElementFormat SetFormatCaches(string itemUri, ElementFormat elementFormatByItemUri)
		{
			_elementFormatCache[elementFormatByItemUri.Id] = elementFormatByItemUri;
			_elementFormatByItemUriCache[itemUri] = elementFormatByItemUri;

			return elementFormatByItemUri;
		}

		/// <summary>
		/// Returns the helper chosen in the constructor; the folder argument does not change the
		/// result.
		/// </summary>
		public IUrlHelper GetUrl(HierarchyElement folder)
		{
			return _urlHelper;
		}
	}
}
