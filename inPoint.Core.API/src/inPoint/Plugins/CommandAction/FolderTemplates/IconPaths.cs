namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    /// <summary>Icons the folder templates are shown with.</summary>
    public partial class IconPaths
    {
        /// <summary>Icon of a template that names none (the folder icon).</summary>
        public string DefaultTemplateIcon { get; set; } = "folder";
    }
}
