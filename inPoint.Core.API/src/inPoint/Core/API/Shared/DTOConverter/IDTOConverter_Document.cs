/*
 * Declares conversion of hierarchy documents and mailbox documents into field dictionaries for API
 * responses, using a URL helper.
 */
using Microsoft.AspNetCore.Mvc;
using Nornenia.Unify.Common;
using System.Collections.Generic;

namespace inPoint.Core.API.Shared.DTOConverter
{
    public interface IDTOConverter_Document
    {
        IDictionary<string, object> ToDTO(IUrlHelper url, ElementFormat ef, HierarchyDocument doc, bool includeAdditionalFields);
        IDictionary<string, object> ToDTO(IUrlHelper url, string itemUri, MailBoxDocument mailDoc);
    }
}
