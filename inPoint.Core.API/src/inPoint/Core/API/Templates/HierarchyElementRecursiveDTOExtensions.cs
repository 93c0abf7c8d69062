using Nornenia.Unify.Common;

namespace inPoint.Core.API.Templates
{
    public static partial class HierarchyElementRecursiveDTOExtensions
    {
        /// <summary>The template folder tree as JSON (for logging).</summary>
        public static string ToJSON(this HierarchyElementRecursiveDTO dto) => SerializationHelper.ToJSON(dto);
    }
}
