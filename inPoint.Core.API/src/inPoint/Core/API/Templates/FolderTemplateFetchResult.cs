/*
 * Pairs a folder template with two public boolean flags, selected and filtered.
 */
using inPoint.Plugins.CommandAction.FolderTemplates;

namespace inPoint.Core.API.Templates
{
    public class FolderTemplateFetchResult
    {
        public bool selected;
        public bool filtered;
        public FolderTemplate template;
    }
}
