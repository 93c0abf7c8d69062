/*
 * Builds two identical three-level folder trees with Node and merges them with
 * HierarchyElementRecursivUtils, which is wired to real format and element converters with null
 * loggers. The merged tree must keep a single path from the root down to the grandchild, and the
 * grandchild's folder gains a checktrail entry set to "$IsDefault".
 */
using System.Collections.Generic;
using System.Linq;
using inPoint.Core.API.Shared.DTOConverter;
using inPoint.Core.API.Templates;
using Microsoft.Extensions.Logging.Abstractions;
using Nornenia.Unify.Common;
using Xunit;

namespace CoreApi.Tests
{
    /// <summary>Merging a folder template into a folder tree (HierarchyElementRecursivUtils.Merge).</summary>
    public class TemplateMergeTests
    {
        private static HierarchyElementRecursiveDTO Node(string itemUri, params HierarchyElementRecursiveDTO[] children)
        {
            // Each node carries only its $ItemUri, so any other entry found in a merged folder was
            // added by the merge.
            return new HierarchyElementRecursiveDTO { Folder = new Dictionary<string, object> { { "$ItemUri", itemUri } }, Children = children.ToList() };
        }

        [Fact]
        public void TreesWithGrandchildrenMerge()
        {
            var format = new DTOConverter_Format(NullLogger<IDTOConverter_Format>.Instance);
            var utils = new HierarchyElementRecursivUtils(NullLogger.Instance, new DTOConverter_ElementV1(NullLogger<IDTOConverter_Element>.Instance, format, new HateoasBuilderV1()), format);

            HierarchyElementRecursiveDTO merged = utils.Merge<ElementField>(Node("root", Node("a", Node("a1"))), Node("root", Node("a", Node("a1"))), false);

            // Single at both levels shows that the matching children were merged and not
            // duplicated.
            HierarchyElementRecursiveDTO grandchild = merged.Children.Single().Children.Single();
            Assert.Equal("a1", grandchild.Folder["$ItemUri"]);
            Assert.Equal("$IsDefault", grandchild.Folder["checktrail"]);
        }
    }
}
