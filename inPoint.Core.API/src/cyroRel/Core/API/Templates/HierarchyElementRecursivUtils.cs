/*
 * Prepares hierarchy template DTOs for use: it strips server-managed fields from each element's
 * field dictionary, merges two DTO trees, and converts a DTO tree into HierarchyElementRecursive
 * objects. Removal and conversion both walk the DTO tree alongside an optional existing hierarchy.
 * They pair each DTO child with the existing child whose ItemUri matches, ignoring case. A matched
 * existing element supplies the element format, and later the ACL data. Merging lines up children
 * by their ItemUri value, lets new values win, and may reject children found only in the new tree.
 * No mutable state is shared; the injected logger and converters are only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Nornenia.Unify.Common;
using inPoint.Core.API.Shared;
using inPoint.Core.API.Shared.DTOConverter;
using inPoint.Plugins.CommandAction.FolderTemplates;
using inPoint.Core.Shared;

namespace inPoint.Core.API.Templates
{
	public class HierarchyElementRecursivUtils : IHierarchyElementRecursivUtils
	{
		private readonly ILogger _logger;
		private readonly IDTOConverter_Element _converter;
		private readonly IDTOConverter_Format _formatsConverter;

		/// <summary>
		/// Any null dependency throws ArgumentNullException, so the fields below are never null.
		/// </summary>
		public HierarchyElementRecursivUtils(ILogger logger, IDTOConverter_Element converter, IDTOConverter_Format formatsConverter)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_converter = converter ?? throw new ArgumentNullException(nameof(converter));
			_formatsConverter = formatsConverter ?? throw new ArgumentNullException(nameof(formatsConverter));
		}

		/// <summary>
		/// Removes Blacklisted Fields From templates.
		/// </summary>
		public void RemoveBlacklistedFields(HierarchyElementRecursiveDTO newValues, HierarchyElementRecursive existingHierarchyElement, IElementFormatFetcher formatFetcher)
		{
			RemoveFromFieldsAndLog(newValues, existingHierarchyElement, formatFetcher);
		}


		/// <summary>
		/// Removes Blacklisted Fields From templates.
		/// </summary>
		/// <param name="parentPath">For logging only</param>
		private void RemoveFromFieldsAndLog(HierarchyElementRecursiveDTO newValues, HierarchyElementRecursive existingHierarchyElement, IElementFormatFetcher formatFetcher, string parentPath = null)
		{
			// Paths grow as "/", then "/[0]/", then "/[0]/[1]/" for the second child of the first
			// child; a null root path becomes "/".
			parentPath += "/";

			// A null newValues gives a null Folder, which the dictionary overload ignores.
			RemoveFromFieldsAndLog(newValues?.Folder, existingHierarchyElement, formatFetcher, parentPath);

			if (newValues?.Children?.Any() == true)
			{
				for (var i = 0; i < newValues.Children.Count; i++)
				{
					// The existing counterpart is found by ItemUri, ignoring case under the
					// current culture. If the child has no ItemUri field or nothing matches, null
					// is passed and the format is derived from the child's own fields.
					var existingItemUri = _formatsConverter.TryGetField(newValues.Children[i].Folder, ElementField.ItemUri, out var itemUri) ? existingHierarchyElement?.Children?.FirstOrDefault(x => string.Equals(x.ItemUri, itemUri as string, StringComparison.CurrentCultureIgnoreCase)) : null;
					RemoveFromFieldsAndLog(newValues.Children[i], existingItemUri, formatFetcher, $"{parentPath}[{i}]");
				}
			}
		}

		/// <summary>
		/// Removes Blacklisted Fields From templates.
		/// </summary>
		/// <param name="parentPath">For logging only</param>
		private void RemoveFromFieldsAndLog(IDictionary<string, object> dic, HierarchyElementRecursive existingHierarchyElement, IElementFormatFetcher formatFetcher, string parentPath)
		{
			if (dic == null)
				return;

			// An existing element's FormatId wins over whatever format the incoming dictionary
			// would imply.
			var elementFormat = existingHierarchyElement == null ? _formatsConverter.GetElementFormat(dic, formatFetcher) : formatFetcher.GetElementFormat(existingHierarchyElement.FormatId);

			// These eight fields are removed from every element at every level of the tree.
			RemoveField(dic, elementFormat, ElementField.PublishedVersion, parentPath);
			RemoveField(dic, elementFormat, ElementField.CurrentVersion, parentPath);
			RemoveField(dic, elementFormat, ElementField.CreatedIn, parentPath);
			RemoveField(dic, elementFormat, ElementField.ModifiedIn, parentPath);
			RemoveField(dic, elementFormat, ElementField.Summary, parentPath);
			RemoveField(dic, elementFormat, ElementField.ThumbnailUri, parentPath);
			RemoveField(dic, elementFormat, ElementField.IconUri, parentPath);
			RemoveField(dic, elementFormat, ElementField.SettingsSummary, parentPath);
		}

		private void RemoveField(IDictionary<string, object> dic, ElementFormat elementFormat, ElementField elementField, string parentPath)
		{
			// A field can appear under a format-specific key from its view settings as well as its
			// generic key. Both keys are removed, and the generic key is removed even when there
			// are no view settings.
			var elementFieldViewSettings = elementFormat.ElementFieldViewSettings.FirstOrDefault(x => x.Field == elementField);
			if (elementFieldViewSettings != null)
			{
				RemoveField(dic, elementFieldViewSettings.ToHierarchyDocumentKey(), parentPath);
			}
			RemoveField(dic, elementField.ToHierarchyDocumentKey(), parentPath);
		}

		private void RemoveField(IDictionary<string, object> dic, string field, string parentPath)
		{
			// A null dictionary or a missing key is a no-op, so nothing is logged for it.
			if (dic?.ContainsKey(field) != true)
				return;

			var fieldValue = dic[field];
			// The value is read before removal so the warning can show what was discarded.
			_logger.LogWarning("Path:{path} Removing field:{fieldName} value:{fieldValue} as this should be set by the CMS API server and not a template", parentPath, field, fieldValue);
			dic.Remove(field);
		}

		/// <summary>
		/// T is validated only when both sides have child lists, so an unsupported T goes unnoticed
		/// while either list is null.
		/// </summary>
		public HierarchyElementRecursiveDTO Merge<T>(HierarchyElementRecursiveDTO original, HierarchyElementRecursiveDTO newValues, bool allowToAddChildren)
		{
			// The other argument is returned as-is, not copied.
			if (newValues == null)
				return original;
			if (original == null)
				return newValues;

			// Folder fields merge with newValues winning. Children merge recursively by ItemUri.
			var result = new HierarchyElementRecursiveDTO
			{
				Folder = Merge(original.Folder, newValues.Folder),
				Children = Merge<T>(original.Children, newValues.Children, allowToAddChildren)
			};

			return result;
		}

		private List<HierarchyElementRecursiveDTO> Merge<T>(List<HierarchyElementRecursiveDTO> original, List<HierarchyElementRecursiveDTO> newValues, bool allowToAddChildren)
		{
			if (original == null)
				return newValues;
			if (newValues == null)
				return original;

			string key;
			// Children are matched on the ItemUri document key. Each child's Folder must hold that
			// key, and its value must be a non-null string, because ToDictionary rejects null
			// keys.
			if (typeof(T).Equals(typeof(ElementField)))
				key = ElementField.ItemUri.ToHierarchyDocumentKey();
			else
				throw new InvalidOperationException($"The only supported type for merging lists is {typeof(T)}");

			// Several entries with the same ItemUri in one list are grouped together, then folded
			// into one below.
			var originalGrouped = original.GroupBy(x => (string)x.Folder[key]).ToDictionary(x => x.Key, x => x.ToArray());
			var newValuesGrouped = newValues.GroupBy(x => (string)x.Folder[key]).ToDictionary(x => x.Key, x => x.ToArray());

			var keys = originalGrouped.Keys.Union(newValuesGrouped.Keys);

			var matchedKeys = keys.Select(id => new
			{
				id,
				o = originalGrouped.ContainsKey(id) ? originalGrouped[id] : Array.Empty<HierarchyElementRecursiveDTO>(),
				n = newValuesGrouped.ContainsKey(id) ? newValuesGrouped[id] : Array.Empty<HierarchyElementRecursiveDTO>()
			}).ToDictionary(x => x.id, x => new
			{
				o = x.o,
				n = x.n
			});

			// Every key falls into exactly one of three buckets: only in the original, only in the
			// new list, or in both.
			var originalOnly = matchedKeys.Where(x => x.Value.o.Length > 0 && x.Value.n.Length == 0).ToDictionary(x => x.Key, x => x.Value.o);

			// Aggregate with no seed returns a lone entry itself. So single-entry groups keep the
			// caller's own DTO instances, and later marks are written into them.
			var originalOnlyUpdated = originalOnly.ToDictionary(x => x.Key, x => x.Value.Aggregate((a, b) => Merge<T>(a, b, allowToAddChildren)));

			var newOnly = matchedKeys.Where(x => x.Value.o.Length == 0 && x.Value.n.Length > 0).ToDictionary(x => x.Key, x => x.Value.n);

			var newOnlyUpdated = newOnly.ToDictionary(x => x.Key, x => x.Value.Aggregate((a, b) => Merge<T>(a, b, allowToAddChildren)));

			// Original entries come before new ones, so in the fold Merge(a, b) lets new values
			// override. For example, o=[A] and n=[B] become Merge(A, B).
			var both = matchedKeys.Where(x => x.Value.o.Length > 0 && x.Value.n.Length > 0).ToDictionary(x => x.Key, x => x.Value.o.Concat(x.Value.n).ToArray());

			var bothUpdated = both.ToDictionary(x => x.Key, x => x.Value.Aggregate((a, b) => Merge<T>(a, b, allowToAddChildren)));

			var ret = new List<HierarchyElementRecursiveDTO>();
			// This check runs only after every group has already been merged recursively. Because
			// allowToAddChildren is passed down, an added grandchild also throws.
			if (newOnlyUpdated.Any())
			{
				if (!allowToAddChildren)
				{
					throw new ArgumentException($"Cannot Add Child Templates to existing elements to keys " + string.Join(",", newOnlyUpdated.Keys));
				}

				var er = newOnlyUpdated.ToDictionary(x => x.Key, x => x.Value);
				// Added subtrees get a "checktrail" mark holding the Summary key. Kept and merged
				// subtrees get the IsDefault key instead.
				er.Foreach(x => LogPath(x.Value, $"{ElementField.Summary.ToHierarchyDocumentKey()}"));
				ret.AddRange(er.Select(x => x.Value));
			}

			if (originalOnlyUpdated.Any())
			{
				var er = originalOnlyUpdated.ToDictionary(x => x.Key, x => x.Value);
				er.Foreach(x => LogPath(x.Value, $"{ElementField.IsDefault.ToHierarchyDocumentKey()}"));
				ret.AddRange(er.Select(x => x.Value));
			}

			if (bothUpdated.Any())
			{
				var er = bothUpdated.ToDictionary(x => x.Key, x => x.Value);
				er.Foreach(x => LogPath(x.Value, $"{ElementField.IsDefault.ToHierarchyDocumentKey()}"));
				ret.AddRange(er.Select(x => x.Value));
			}

			return ret;
		}

		/// <summary>
		/// Every descendant receives the same mark, because the walk continues into children even
		/// when a node already has one.
		/// </summary>
		private static void LogPath(HierarchyElementRecursiveDTO self, string breadCrumb)
		{
			// An existing "checktrail" entry is kept. Calling this twice on the same subtree, or
			// merging a tree that was already merged, leaves the first mark in place.
			if (self?.Folder != null && !self.Folder.ContainsKey("checktrail"))
				self.Folder.Add("checktrail", breadCrumb);
			self?.Children?.Foreach(x => LogPath(x, breadCrumb));
		}

		/// <summary>
		/// Merges two element field dictionaries; values of the second one win.
		/// </summary>
		private static IDictionary<string, object> Merge(IDictionary<string, object> first, IDictionary<string, object> second)
		{
			// Returns the other instance uncopied when one side is null.
			if (first == null)
				return second;
			if (second == null)
				return first;
			// The first dictionary is copied, so neither input changes. For example, {a:1,b:2} and
			// {b:3} give {a:1,b:3}.
			var result = new Dictionary<string, object>(first);
			foreach (var keyValues in second)
			{
				result[keyValues.Key] = keyValues.Value;
			}

			return result;
		}

		/// <summary>
		/// The root starts with a null path, so error paths begin with "/".
		/// </summary>
		public HierarchyElementRecursive ToHierarchyElementRecursive(HierarchyElementRecursiveDTO self, HierarchyElementRecursive existingHierarchyElement, IElementFormatFetcher elementFormatFetcher)
		{
			return ToHierarchyElementRecursive(self, existingHierarchyElement, elementFormatFetcher, null);
		}

		private HierarchyElementRecursive ToHierarchyElementRecursive(HierarchyElementRecursiveDTO self, HierarchyElementRecursive existingHierarchyElement, IElementFormatFetcher elementFormatFetcher, string parentPath)
		{
			HierarchyElement fromDto;
			try
			{
				fromDto = _converter.FromDTO(self.Folder, existingHierarchyElement, elementFormatFetcher);
			}
			catch (Exception ex)
			{
				// With the root named "Root", a failure in one of its children reports "Failed
				// processing element /Root/" followed by the inner message.
				throw new Exception("Failed processing element " + parentPath + "/" + ex.Message, ex);
			}

			// Children are converted after their parent because their path uses the parent's
			// WebDavName.
			var children = ToHierarchyElementRecursiveList(self.Children, fromDto, existingHierarchyElement, elementFormatFetcher, parentPath + "/" + fromDto.WebDavName);

			// DefaultAcl, Rights and Rules come from the matched existing element. An element with
			// no match gets false and null.
			return new HierarchyElementRecursive(fromDto, existingHierarchyElement?.DefaultAcl == true, existingHierarchyElement?.Rights, existingHierarchyElement?.Rules, true) { Children = children };
		}

		private List<HierarchyElementRecursive> ToHierarchyElementRecursiveList(List<HierarchyElementRecursiveDTO> self, HierarchyElement currentHierarchyElement, HierarchyElementRecursive existingHierarchyElement, IElementFormatFetcher elementFormatFetcher, string parentPath)
		{
			// A null child list stays null rather than becoming empty.
			if (self == null)
				return null;

			var result = new List<HierarchyElementRecursive>();
			foreach (var hierarchyElementRecursiveDto in self)
			{
				result.Add(ToHierarchyElementRecursive(hierarchyElementRecursiveDto, GetHierarchyElement(existingHierarchyElement, hierarchyElementRecursiveDto), elementFormatFetcher, parentPath));
			}

			return result;
		}

		private HierarchyElementRecursive GetHierarchyElement(HierarchyElementRecursive thisHierarchyElement, HierarchyElementRecursiveDTO childHierarchyElementDTO)
		{
			// There is no match without an existing parent, a child Folder, or an ItemUri field.
			if (thisHierarchyElement == null || childHierarchyElementDTO?.Folder == null)
				return null;
			if (!_formatsConverter.TryGetField(childHierarchyElementDTO.Folder, ElementField.ItemUri, out var itemUri))
				return null;
			// This lookup ignores case with the invariant culture, unlike the current-culture
			// lookup used during field removal.
			return thisHierarchyElement?.Children?.FirstOrDefault(x => string.Equals(x.ItemUri, itemUri as string, StringComparison.InvariantCultureIgnoreCase));
		}
	}
}
