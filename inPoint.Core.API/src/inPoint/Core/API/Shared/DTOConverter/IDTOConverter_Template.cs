/*
 * Declares mapping between folder templates and their DTOs, with optional HATEOAS links and a
 * summary variant that needs a template fetcher. It also declares conversion of a recursive folder
 * hierarchy into its DTO.
 */
using inPoint.Core.API.Templates;
using inPoint.Plugins.CommandAction.FolderTemplates;

namespace inPoint.Core.API.Shared.DTOConverter
{
    public interface IDTOConverter_Template
    {
        T FromTemplate<T>(T newDTO, FolderTemplate template, Hateoas[] links = null)
            where T : FolderTemplateDTO;
        FolderTemplate FromDTO(FolderTemplateDTO dto);

        T FromTemplateWithSummary<T>(T newDTO, FolderTemplate template, IFolderTemplateFetcher templateFetcher, Hateoas[] links = null)
            where T : FolderTemplateDTOWithSummary;
        FolderTemplate FromDTO(FolderTemplateDTOWithSummary dto, HierarchyElementRecursive existingFolder, IElementFormatFetcher formatFetcher);
        HierarchyElementRecursiveDTO ToHierarchyElementRecursiveDTO(HierarchyElementRecursive folder, IFolderTemplateFetcher folderTemplateFetcher, bool includeAdditionalFields);
    }
}
