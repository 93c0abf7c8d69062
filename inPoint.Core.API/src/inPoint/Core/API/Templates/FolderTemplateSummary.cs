namespace inPoint.Core.API.Templates
{
    /// <summary>
    /// The summary (folder tree) of a folder template as JSON-patch paths name it: "Folder" and
    /// "Children" (see FolderTemplateAdapter).
    /// </summary>
    public partial class FolderTemplateSummary : HierarchyElementRecursiveDTO
    {
    }
}
