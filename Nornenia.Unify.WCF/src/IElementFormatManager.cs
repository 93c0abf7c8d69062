using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    /// <summary>The element-format look-ups the schema retriever (Messages.SchemaRetriever) needs.</summary>
    public interface IElementFormatManager
    {
        ElementFormat GetElementFormatForFolderId(int hierarchyId, int folderId, int tenantId);

        ElementFormat GetElementFormatForAU(int hierarchyId, int tenantId);
    }

    /// <summary>Fields of a format that are hidden (ElementFormatManager.GetInvisibleFields).</summary>
    public class HierarchyItemFieldCollection
    {
        public System.Collections.Generic.HashSet<DocumentField> DocumentFields { get; set; } = new System.Collections.Generic.HashSet<DocumentField>();

        public System.Collections.Generic.HashSet<ElementField> ElementFields { get; set; } = new System.Collections.Generic.HashSet<ElementField>();
    }
}
