/*
 * Declares operations on recursive hierarchy element trees: merging two DTO trees, removing
 * blacklisted fields from incoming values against an existing element, and turning a DTO into the
 * domain type with a format fetcher.
 */
using inPoint.Core.API.Shared;
using inPoint.Plugins.CommandAction.FolderTemplates;

namespace inPoint.Core.API.Templates
{
	public interface IHierarchyElementRecursivUtils
	{
		HierarchyElementRecursiveDTO Merge<T>(HierarchyElementRecursiveDTO original, HierarchyElementRecursiveDTO newValues, bool allowToAddChildren);
		void RemoveBlacklistedFields(HierarchyElementRecursiveDTO newValues, HierarchyElementRecursive existingHierarchyElement, IElementFormatFetcher formatFetcher);
		HierarchyElementRecursive ToHierarchyElementRecursive(HierarchyElementRecursiveDTO self, HierarchyElementRecursive existingHierarchyElement, IElementFormatFetcher elementFormatFetcher);
	}
}
