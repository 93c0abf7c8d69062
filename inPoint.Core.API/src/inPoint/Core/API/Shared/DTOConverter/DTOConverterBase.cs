/*
 * Turns hierarchy documents and mailbox documents into flat string-keyed dictionaries for API
 * responses. The base class supplies AddFields overloads that pass each field not yet in the added
 * set, and whose value is non-null, to a caller-supplied callback. The document converter fills
 * its dictionary in passes. Fields the element format configures for display come first under
 * their common names, then the standard get fields, then the additional fields when requested, and
 * finally a links entry from the injected HATEOAS builder. The added set, shared across passes,
 * keeps a field from being emitted twice under different keys.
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
    public abstract class DTOConverterBase
    {
        protected DTOConverterBase()
        {
        }

        /// <summary>
        /// Fields already in added are skipped, and so are fields whose value on the element is
        /// null. Added itself is not modified here, so a caller that wants later passes to skip
        /// these fields must record them itself.
        /// </summary>
        protected void AddFields(HierarchyElement ele, HashSet<ElementField> added, IEnumerable<ElementField> fields,
            Action<ElementField, object> add)
        {
            foreach (ElementField f in fields)
            {
                if (!added.Contains(f))
                {
                    object value = ele[f];
                    if (value != null)
                    {
                        add(f, value);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same filtering as the element overload to document fields, read through the
        /// document indexer.
        /// </summary>
        protected void AddFields(HierarchyDocument doc, HashSet<DocumentField> added, IEnumerable<DocumentField> fields,
            Action<DocumentField, object> add)
        {
            foreach (DocumentField f in fields)
            {
                if (!added.Contains(f))
                {
                    object value = doc[f];
                    if (value != null)
                    {
                        add(f, value);
                    }
                }
            }
        }
    }

    public abstract class DTOConverter_Document : DTOConverterBase, IDTOConverter_Document
    {
        private readonly ILogger _logger;
        private readonly IHateoasBuilder _hateoasBuilder;

        public DTOConverter_Document(ILogger<IDTOConverter_Document> logger,
            IHateoasBuilder hateoasBuilder) : base()
        {
            _logger = logger ?? throw new ArgumentNullException("logger");
            _hateoasBuilder = hateoasBuilder ?? throw new ArgumentNullException("hateoasBuilder");
        }

        /// <summary>
        /// Every write except links uses Add, which throws ArgumentException if the key is already
        /// present, so keys produced by the different passes must not collide.
        /// </summary>
        public IDictionary<string, object> ToDTO(IUrlHelper url, ElementFormat ef, HierarchyDocument doc, bool includeAdditionalFields)
        {
            var additionalKeys = new Dictionary<string, object>();

            var added = new HashSet<DocumentField>();

            foreach (var cf in Enum.GetValues(typeof(DocumentField)).Cast<DocumentField>().Where(cf => cf != DocumentField.UNDEFINED))
            {
                var fieldTypeSettings = ef.DocumentFieldViewSettings.FirstOrDefault(c => c.Field == cf);
                if (fieldTypeSettings == null)
                {
                    continue;
                }

                // The field is marked as handled even when its value is null, so the later default
                // and additional passes will not emit it under their own key.
                added.Add(cf);
                var value = doc[cf];
                if (value != null)
                {
                    additionalKeys.Add(fieldTypeSettings.CommonName, value);
                }
            }

            AddFields(doc, added, HierarchyDocumentDtoSettings.DocumentFieldsForGet, (f, value) =>
            {
                additionalKeys.Add(HierarchyDocumentDtoSettings.ToHierarchyDocumentKey(f), value);
            });

            if (includeAdditionalFields)
            {
                AddFields(doc, added, HierarchyDocumentDtoSettings.DocumentFieldsForGetAdditional, (f, value) =>
                {
                    additionalKeys.Add(HierarchyDocumentDtoSettings.ToHierarchyDocumentKey(f), value);
                });
                foreach (var tp in HierarchyDocumentDtoSettings.GetHierarchyDocumentFieldsForGetAdditional(doc))
                {
                    if (tp.value != null)
                    { 
                       additionalKeys.Add(tp.key, tp.value);
                    }
                }
            }

            // Links are attached only when a URL helper is supplied; an existing links entry is
            // replaced, with a warning logged, rather than rejected.
            if (url != null)
            {
                if (additionalKeys.ContainsKey("links"))
                {
                    _logger.LogWarning("URI/Link duplication in ToDTO.  Overwrote previous value from {0}", additionalKeys["links"]);
                }

                additionalKeys["links"] = _hateoasBuilder.GetDocumentLinks(url, doc.ItemUri);
            }

            return additionalKeys;
        }

        public IDictionary<string, object> ToDTO(IUrlHelper url, string itemUri, MailBoxDocument mailDoc)
        {
            var additionalKeys = new Dictionary<string, object>();

            additionalKeys["uri"] = itemUri;

            foreach (var cf in Enum.GetValues(typeof(MailField)).Cast<MailField>().Where(cf => cf != MailField.UNDEFINED))
            {
                var value = mailDoc[cf];
                if (value != null)
                {
                    // Keys are the enum member name with a leading underscore, so a member named
                    // Subject yields "_Subject"; a null value leaves the key absent.
                    additionalKeys.Add(string.Format("_{0}", cf), value);
                }
            }

            if (url != null)
            {
                if (additionalKeys.ContainsKey("links"))
                {
                    _logger.LogWarning("URI/Link duplication in ToDTO.  Overwrote previous value from {0}", additionalKeys["links"]);
                }

                additionalKeys["links"] = _hateoasBuilder.GetDocumentLinks(url, itemUri);
            }

            return additionalKeys;
        }
    }

    public class DTOConverter_DocumentV1 : DTOConverter_Document
    {
        public DTOConverter_DocumentV1(ILogger<IDTOConverter_Document> logger,
            HateoasBuilderV1 hateoasBuilder) : base(logger, hateoasBuilder)
        { }
    }
}
