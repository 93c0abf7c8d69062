/*
 * Holds one item URI, given as text or as a parsed ItemURI, and parses it and resolves its linked
 * original only when first asked, through Lazy fields. The parsed and original accessors, which
 * each Verify check uses, read through ProcessWithInfo. ProcessWithInfo logs a failure and
 * rethrows it as an UNEXPECTED inPointException that names the calling member. A fixed set of
 * special URI strings is never parsed. The Verify methods return this so checks can be chained.
 */
using System;
using System.Linq;
using inPoint.Common;
using log4net;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Unify.Common;
using A = inPoint.Common.L10n;

namespace Nornenia.API
{
	public partial class ItemUriUtil
	{
		/// <summary>
		/// Raw URI text as given, or the ToString result of the ItemURI argument; null when that
		/// argument was null.
		/// </summary>
		private readonly string _itemUri;
		private readonly Lazy<string> _originalItemUriLazy;
		private readonly Lazy<ItemURI> _itemURILazy;
		private readonly Lazy<ItemURI> _originalItemURILazy;

		public ItemUriUtil(string itemUri)
			: this()
		{
			_itemUri = itemUri;
			_itemURILazy = new Lazy<ItemURI>(() => ParseItemUri(itemUri));
		}

		public ItemUriUtil(ItemURI itemURI)
			: this()
		{
			_itemUri = itemURI?.ToString();
			_itemURILazy = new Lazy<ItemURI>(() => itemURI);
		}

		private ItemUriUtil()
		{
			// These lambdas read the instance fields only when first evaluated, so it does not
			// matter that the public constructors assign _itemURILazy after this body runs.
			_originalItemURILazy = new Lazy<ItemURI>(() => PointToOriginalItemUri(_itemURILazy.Value));
			// Special URIs skip _originalItemURILazy, because parsing a special string throws, and
			// come back unchanged; other URIs give the linked item's URI cast to string.
			_originalItemUriLazy = new Lazy<string>(() =>
				!CheckIsSpecialUri(_itemUri)
					? (string)_originalItemURILazy.Value
					: _itemUri);
		}

		private static readonly ILog Logger = LogManager.GetLogger(A._("eidLink"));

		public string ItemUri()
		{
			return _itemUri;
		}

		public ItemURI ItemURI([System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
		{
			// Lazy<T> in its default mode caches an exception from its factory, so a URI that
			// failed to parse fails the same way on every later call.
			return ProcessWithInfo(_itemUri, () => _itemURILazy.Value, methodName);
		}

		public string OriginalItemUri([System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
		{
			return ProcessWithInfo(_itemUri, () => _originalItemUriLazy.Value, methodName);
		}

		public ItemURI OriginalItemURI([System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
		{
			return ProcessWithInfo(_itemUri, () => _originalItemURILazy.Value, methodName);
		}

		public bool IsSpecialUri => CheckIsSpecialUri(ItemUri());

		private static bool CheckIsSpecialUri(string itemUri)
		{
			// The membership test is case-insensitive and culture-invariant; a null itemUri
			// matches none of the entries.
			return new[] {
				A._("0B00474F5C614D1E405B615A450C411A5E444D1F5E46"),
				A._("363C1234555514780C280A"),
				A._("524731244E0C0F1C05092436160003120C471A001722"),
				A._("47020C0B16"),
				A._("04245C5D1B32520B444A0411422E57085B180F02061F07")
				}
			.Contains(itemUri, StringComparer.InvariantCultureIgnoreCase);
		}

		public ItemUriUtil VerifyNoDocumentLink([System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
		{
			// Rejects a URI whose EidLink is set; a null ItemURI, which comes from a null or empty
			// string, passes.
			if (IsSpecialUri) return this;
			ItemURI itemUri = ItemURI(methodName);
			if (itemUri != null)
			{
				if (itemUri.EidLink != null)
					throw new inPointException(
						inPointStatus.ARGUMENT,
						A._("300D795E791B5E4441501F061A464A44021B4A496444400469736A116C4141726A175A142C") +
						itemUri.ToStringEx(),
						methodName);
			}
			return this;
		}

		public ItemUriUtil VerifyNoDocument([System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
		{
			if (IsSpecialUri) return this;
			// The link check runs first, so a URI carrying an EidLink fails there before Eid is
			// tested.
			VerifyNoDocumentLink(methodName);
			ItemURI itemUri = ItemURI(methodName);
			if (itemUri != null)
			{
				if (itemUri.Eid != null)
					throw new inPointException(
						inPointStatus.ARGUMENT,
						A._("300D795E791B5E4441501F061A464A44021B4A496444400469736A116C4141726A175A142C") +
						itemUri.ToStringEx(),
						methodName);
			}
			return this;
		}

		public ItemUriUtil VerifyDocument([System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
		{
			// There is no special-URI early return here, so a special string URI reaches
			// ParseItemUri through ItemURI and fails as an UNEXPECTED exception instead of
			// passing.
			ItemURI itemUri = ItemURI(methodName);
			if (itemUri != null)
			{
				if (itemUri.Eid == null)
					throw new inPointException(
						inPointStatus.ARGUMENT,
						A._("300D795E791B5E4441501F061A464A44021B4A496444400469736A116C4141726A175A142C") +
						itemUri.ToStringEx(),
						methodName);
			}
			return this;
		}

		public ItemUriUtil VerifyNoLink([System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
		{
			if (IsSpecialUri) return this;
			ItemURI itemUri = ItemURI(methodName);
			if (itemUri != null)
			{
				if (itemUri.HasLink)
					throw new inPointException(
						inPointStatus.ARGUMENT,
						A._("300D795E791B5E4441501F061A464A44021B4A496444400469736A116C4141726A175A142C") +
						itemUri.ToStringEx(),
						methodName);
			}
			return this;
		}

		public ItemUriUtil VerifyNoLinkItselve([System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
		{
			if (IsSpecialUri) return this;
			ItemURI itemUri = ItemURI(methodName);
			if (itemUri != null)
			{
				if (itemUri.IsLinkItselve)
					throw new inPointException(
						inPointStatus.ARGUMENT,
						A._("300D795E791B5E4441501F061A464A44021B4A496444400469736A116C4141726A175A142C") +
						itemUri.ToStringEx(),
						methodName);
			}
			return this;
		}

		private static ItemURI ParseItemUri(string itemUri)
		{
			if (string.IsNullOrEmpty(itemUri)) return null;
			if (CheckIsSpecialUri(itemUri))
				throw new Exception(A._("30024F08513F4B59660C2651104949") + itemUri + A._("30034A636947531E5429116B1A045C1320725A15731A20750F116A3C74027A0832700A137065774D7503620E6B740E"));
			return new ItemURI(itemUri);
		}

		private static ItemURI PointToOriginalItemUri(ItemURI itemURI)
		{
			// A null URI yields null instead of calling GetLinkedItemUri.
			return itemURI?.GetLinkedItemUri();
		}

		private static TResult ProcessWithInfo<TKey, TResult>(TKey tKey, Func<TResult> func, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
		{
			try
			{
				return func();
			}
			catch (Exception ex)
			{
				// The message carries the key. The original exception and its message are passed
				// on to the new inPointException, after the message and exception are logged.
				string message = A._("300E2943294C1D5B415F195F465F") + tKey.ToStringEx() + A._("30120D44677B560E390F21631552173A111E0A3F142419073F22773E214E1B4D29251A73682C67432D143522");
				Logger.Error(message, ex);
				throw new inPointException(inPointStatus.UNEXPECTED, message, ex.Message, ex, methodName);
			}
		}
	}
}
