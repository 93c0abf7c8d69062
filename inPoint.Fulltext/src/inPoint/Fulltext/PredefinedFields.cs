/*
 * Holds the names of the index fields treated as predefined, plus a case-insensitive lookup of
 * them. IndexItem pairs an item URI with two lists of metadata name/value pairs.
 */
using System;
using System.Collections.Generic;

namespace inPoint.Fulltext
{
	public class PredefinedFields
	{
		public const String FormatId          = "formatId";
		public const String ElementType       = "elementType";
		public const String ItemType          = "itemType";
		public const String Breadcrumb        = "breadcrumb";
		public const String body              = "body";
		public const String Itemuri           = "itemUri";
		public const String IndexStatus       = "indexStatus";
		public const String AllowedUsers      = "allowedUsers";
		public const String AllowedGroups     = "allowedGroups";
		public const String ShareName         = "shareName";
		public const String Deleted           = "deleted";
		public const String FileHashes        = "fileHashes";
		public const String AllHashtags       = "allHashtags";
		public const String Hashtags          = "hashtags";
		public const String IpAll             = "ipAll";
		public const String AclId             = "aclId";
		public const String BrowseGroup       = "browseGroup";
		public const String LinkId            = "linkId";

		/// <summary>
		/// Returns the shared static instance itself, not a copy, so any change a caller makes to
		/// it is seen by every other user.
		/// </summary>
		public static Dictionary<String, String> AllPredefinedFields => _allPredefinedFields;

		/// <summary>
		/// Each key maps to itself, so looking up "FORMATID" returns the canonical spelling
		/// "formatId". Because the comparer ignores case, two names differing only in case would
		/// make the initializer throw when the type is first used.
		/// </summary>
		private static Dictionary<String, String> _allPredefinedFields =
			new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
			{
				{ FormatId, FormatId },
				{ ElementType, ElementType },
				{ ItemType, ItemType },
				{ Breadcrumb, Breadcrumb },
				{ body, body },
				{ Itemuri, Itemuri },
				{ IndexStatus, IndexStatus },
				{ AllowedUsers, AllowedUsers },
				{ AllowedGroups, AllowedGroups },
				{ ShareName, ShareName },
				{ Deleted, Deleted },
				{ FileHashes, FileHashes },
				{ Hashtags, Hashtags },
				{ AllHashtags, AllHashtags },
				{ AclId, AclId },
				{ BrowseGroup, BrowseGroup },
				{ LinkId, LinkId }
			};
	}

	/// <summary>
	/// ItemUri starts null until it is assigned, while both metadata lists start empty, so callers
	/// can add to them without a null check.
	/// </summary>
	public class IndexItem
	{
		public string ItemUri;
		public List<Nornenia.API.NameValue> MetaDataLast = new List<Nornenia.API.NameValue>();
		public List<Nornenia.API.NameValue> MetaDataParent = new List<Nornenia.API.NameValue>();
	}
}
