/*
 * Declares conversion of folder and document field view settings into result DTOs and selection of
 * the active ones. It also declares lookup of an element format and of single field values from an
 * element dictionary.
 */
using System.Collections.Generic;
using Nornenia.Unify.Common;
using inPoint.Core.API.Formats;
using inPoint.Core.API.Shared;

namespace inPoint.Core.API.Shared.DTOConverter
{
	public interface IDTOConverter_Format
    {
        FolderFormatResultDTO ToDTO(ElementFieldViewSettings elementField);
        DocumentFormatResultDTO ToDTO(DocumentFieldViewSettings elementField);
        List<FolderFormatResultDTO> GetActiveSettingsDTOs(List<ElementFieldViewSettings> elementFields);
        List<DocumentFormatResultDTO> GetActiveSettingsTODs(List<DocumentFieldViewSettings> documentFields);
        ElementFormat GetElementFormat(IDictionary<string, object> hierarchyElementDto, IElementFormatFetcher elementFormatFetcher);
        /// <summary>
        /// Follows the Try pattern: the return value tells whether the field was found, and the
        /// value comes out through the out parameter.
        /// </summary>
        bool TryGetField(IDictionary<string, object> hierarchyElementDto,
            ElementField elementField,
            ElementFormat elementFormat,
            out object value);

        bool TryGetField(IDictionary<string, object> hierarchyElementDto,
            ElementField eleField,            
            out object value);
    }
}
