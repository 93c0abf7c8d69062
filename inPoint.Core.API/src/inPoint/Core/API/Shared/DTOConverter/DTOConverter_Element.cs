/*
 * Converts hierarchy elements to flat string-keyed dictionaries and back. ToDTO follows the
 * document converter: format-configured fields come first, then standard and optional additional
 * fields through the base AddFields, with a shared added set preventing repeats, and finally
 * folder links from the HATEOAS builder. FromDTO first resolves the element format, either from
 * the existing element's format id or from the DTO through the format converter. InnerFromDTO then
 * copies each entry onto a new element, routing recognised field keys to typed fields and the rest
 * to format-defined fields by name.
 */
using inPoint.Core.Shared;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Nornenia.Unify.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace inPoint.Core.API.Shared.DTOConverter
{
    public abstract class DTOConverter_Element : DTOConverterBase, IDTOConverter_Element
    {
        private readonly ILogger _logger;
        private readonly IDTOConverter_Format _formatConverter;
        private readonly IHateoasBuilder _hateoasBuilder;

        public DTOConverter_Element(ILogger<IDTOConverter_Element> logger, IDTOConverter_Format formatConverter,
            IHateoasBuilder hateoasBuilder) : base()
        {
            _logger = logger ?? throw new ArgumentNullException("logger");
            _formatConverter = formatConverter ?? throw new ArgumentNullException("formatConverter");
            _hateoasBuilder = hateoasBuilder ?? throw new ArgumentNullException("hateoasBuilder");
        }

        public IDictionary<string, object> ToDTO(IUrlHelper url, ElementFormat ef, HierarchyElement ele, bool includeAdditionalFields)
        {
            var additionalKeys = new Dictionary<string, object>();

            var added = new HashSet<ElementField>();

            // Each ElementField value is looked up in the format's view settings; values without a
            // setting are skipped and stay unmarked, so later passes may still emit them.
            foreach (var cf in Enum.GetValues(typeof(ElementField)).Cast<ElementField>())
            {
                var fieldTypeSettings = ef.ElementFieldViewSettings.FirstOrDefault(c => c.Field == cf);
                if (fieldTypeSettings == null)
                {
                    continue;
                }

                added.Add(cf);
                var value = ele[cf];
                if (value != null)
                {
                    // The key is derived from the view setting itself rather than from the bare
                    // field, and Add throws if that key was already written.
                    additionalKeys.Add(HierarchyDocumentDtoSettings.ToHierarchyDocumentKey(fieldTypeSettings), value);
                }
            }

            AddFields(ele, added, HierarchyDocumentDtoSettings.ElementFieldsForGet, (f, value) =>
            {
                additionalKeys.Add(HierarchyDocumentDtoSettings.ToHierarchyDocumentKey(f), value);
            });

            if (includeAdditionalFields)
            {
                AddFields(ele, added, HierarchyDocumentDtoSettings.ElementFieldsForGetAdditional, (f, value) =>
                {
                    additionalKeys.Add(HierarchyDocumentDtoSettings.ToHierarchyDocumentKey(f), value);
                });
                foreach (var tp in HierarchyDocumentDtoSettings.GetHierarchyElementFieldsForGetAdditional(ele))
                {
                    if (tp.value != null)
                    {
                        additionalKeys.Add(tp.key, tp.value);
                    }
                }
            }

            if (url != null)
            {
                if (additionalKeys.ContainsKey("links"))
                {
                    _logger.LogWarning("URI/Link duplication in ToDTO.  Overwrote previous value from {0}", additionalKeys["links"]);
                }

                additionalKeys["links"] = _hateoasBuilder.GetFolderLinks(url, ele.ItemUri);
            }

            return additionalKeys;
        }

        /// <summary>
        /// When an existing element is passed, its stored format wins over anything the DTO says.
        /// That element is used only for the lookup and is not updated; a fresh element is returned
        /// instead.
        /// </summary>
        public HierarchyElement FromDTO(IDictionary<string, object> hierarchyElementDto, HierarchyElement optionalHierarchyElement,
            IElementFormatFetcher elementFormatFetcher)
        {
            ElementFormat ef = null;

            if (optionalHierarchyElement != null)
            {
                ef = elementFormatFetcher.GetElementFormat(optionalHierarchyElement.FormatId);
            }
            else
            {
                ef = _formatConverter.GetElementFormat(hierarchyElementDto, elementFormatFetcher);
            }

            var result = InnerFromDTO(hierarchyElementDto, ef);

            return result;
        }

        private HierarchyElement InnerFromDTO(IDictionary<string, object> hierarchyElementDto, ElementFormat ef)
        {
            // A null DTO yields null, but only after the format lookup in FromDTO has already run.
            if (hierarchyElementDto == null)
            {
                return null;
            }

            var element = new HierarchyElement();

            foreach (var kvp in hierarchyElementDto)
            {
                // The links entry is output-only, written by ToDTO, so it is dropped on the way
                // back in.
                if ("links".Equals(kvp.Key))
                {
                    continue;
                }

                if (HierarchyDocumentDtoSettings.TryParseByTypeKey(kvp.Key, out ElementField f))
                {
                    element[f] = kvp.Value;
                }
                else
                {
                    // Keys that do not parse as typed field keys are stored as format-defined
                    // fields, resolved by name through ef.
                    element[kvp.Key, ef] = kvp.Value;
                }
            }

            return element;
        }
    }

    public class DTOConverter_ElementV1 : DTOConverter_Element
    {
        public DTOConverter_ElementV1(ILogger<IDTOConverter_Element> logger,
            IDTOConverter_Format formatConverter,
            HateoasBuilderV1 hateoasBuilder) : base(logger, formatConverter, hateoasBuilder)
        {
        }
    }
}
