/*
 * A single hypermedia link, made of a uri and a rel, together with constants for the link
 * collection key and common rel names. The static link helpers create a new HateoasBuilderV1 on
 * each call and forward to it. HasHateoasSuffix tests whether an Accept header ends with the JSON
 * content type followed by the HATEOAS format suffix.
 */
using System;

using Microsoft.AspNetCore.Mvc;

using inPoint.Core.API.Shared.DTOConverter;

namespace inPoint.Core.API.Shared
{
	public class Hateoas
	{
		public const string Links = "$links";

		public const string self = "self";
		public const string parent = "parent";
		public const string icon = "icon";
		public const string latestVersion = "latest-version";

		public string uri;

		/// <summary>
		/// The field initializer means the parameterless constructor also yields a "self" link.
		/// </summary>
		public string rel = self;

		[Obsolete("Better use the ctor wit (uri, rel)")]
		public Hateoas()
		{
		}

		public Hateoas(string uri, string rel = self)
		{
			this.uri = uri;
			this.rel = rel;
		}

		[Obsolete("Use HateoasBuilder.GetUserLinks()")]
		public static Hateoas[] GetUserLinks(IUrlHelper url, int id)
		{
			return new HateoasBuilderV1().GetUserLinks(url, id);
		}

		[Obsolete("Use HateoasBuilder.GetGroupLinks()")]
		public static Hateoas[] GetGroupLinks(IUrlHelper url, int id)
		{
			return new HateoasBuilderV1().GetGroupLinks(url, id);
		}

		[Obsolete("Use HateoasBuilder.GetReminderLinks()")]
		public static Hateoas[] GetReminderLinks(IUrlHelper url, int id)
		{
			return new HateoasBuilderV1().GetReminderLinks(url, id);
		}

		public static bool HasHateoasSuffix(string accept)
		{
			// The comparison ignores case, and a null header gives false. Only the end of the
			// header is checked, so anything after the suffix, such as a trailing parameter, makes
			// the test fail.
			return accept?.EndsWith(ApiHelper.ContentType.ApplicationJson + ApiHelper.ContentType.HateoasFormat,
				StringComparison.OrdinalIgnoreCase) ?? false;
		}
	}
}
