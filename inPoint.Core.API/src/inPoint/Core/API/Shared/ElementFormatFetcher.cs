/*
 * Caches element formats fetched through IUnifyWcf, keyed both by format id and by item URI. A URI
 * lookup stores only the format's id and then resolves through the id cache, so both lookups share
 * one set of ElementFormat objects. Entries are never removed and live as long as the fetcher
 * instance.
 */
using System;
using System.Collections.Generic;

using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;

namespace inPoint.Core.API.Shared
{
	/// <summary>
	/// Caching decorator for IUnifyWcf - stores ElementFormat object into a cache
	/// </summary>
	public class ElementFormatFetcher : IElementFormatFetcher
	{
		private readonly IUnifyWcf _unifyWCF;
		private readonly Dictionary<int, ElementFormat> _elementFormatsById;
		/// <summary>
		/// Maps an item URI to the Id of the format the service returned for it; the format itself
		/// lives in _elementFormatsById.
		/// </summary>
		private readonly Dictionary<string, int> _elementFormatsByItemUri;

		public ElementFormatFetcher(IUnifyWcf unifyWCF)
		{
			_unifyWCF = unifyWCF ?? throw new ArgumentNullException(nameof(unifyWCF));

			_elementFormatsById = new Dictionary<int, ElementFormat>();
			_elementFormatsByItemUri = new Dictionary<string, int>();
		}

		public ElementFormat GetElementFormatByItemUri(string itemUri)
		{
			if (_elementFormatsByItemUri.TryGetValue(itemUri, out var itemId))
			{
				return GetElementFormat(itemId);
			}

			// The item URI is cached under the id of the format the service returned.
			var elementFormatRes = _unifyWCF.GetElementFormatByItemUri(itemUri);
			// A null result is not cached, so a URI without a format goes back to the service on
			// every call.
			if (elementFormatRes == null) return null;
			itemId = elementFormatRes.Id;
			_elementFormatsByItemUri[itemUri] = itemId;
			_elementFormatsById[itemId] = elementFormatRes;
			return elementFormatRes;
		}

		public ElementFormat GetElementFormat(int formatId)
		{
			if (_elementFormatsById.TryGetValue(formatId, out var elementFormat))
			{
				return elementFormat;
			}

			var elementFormatRes = _unifyWCF.GetElementFormat(formatId);
			// Unlike the URI path, whatever the service returns is stored here, null included, and
			// later calls for this id return it from the cache.
			_elementFormatsById[formatId] = elementFormatRes;
			return elementFormatRes;
		}
	}
}
