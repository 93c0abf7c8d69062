/*
 * Declares two-way conversion between hierarchy elements and field dictionaries. Reading a
 * dictionary back can take an existing element and resolves formats through the supplied fetcher.
 */
using System;
using System.Collections.Generic;
using inPoint.Core.API.Shared;
using Microsoft.AspNetCore.Mvc;
using Nornenia.API;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Shared.DTOConverter
{
    public interface IDTOConverter_Element
    {
        IDictionary<String, object> ToDTO(IUrlHelper url, ElementFormat ef, HierarchyElement ele, bool includeAdditionalFields);
        HierarchyElement FromDTO(IDictionary<String, object> hierarchyElementDto, HierarchyElement optionalHierarchyElement, IElementFormatFetcher elementFormatFetcher);
    }
}
