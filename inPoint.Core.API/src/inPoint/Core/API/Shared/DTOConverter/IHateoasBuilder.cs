/*
 * Declares builders of HATEOAS link arrays for documents, folders, users, groups, reminders and
 * folder templates, plus a folder template self URI.
 */
using Microsoft.AspNetCore.Mvc;

namespace inPoint.Core.API.Shared.DTOConverter
{
    public interface IHateoasBuilder
    {
        Hateoas[] GetDocumentLinks(IUrlHelper url, string itemUri);
        Hateoas[] GetFolderLinks(IUrlHelper url, string itemUri);
        Hateoas[] GetUserLinks(IUrlHelper url, int id);
        Hateoas[] GetGroupLinks(IUrlHelper url, int id);
        Hateoas[] GetReminderLinks(IUrlHelper url, int id);
        Hateoas[] GetFolderTemplateLinks(IUrlHelper url, string itemUri, string templateName);
        string FolderTemplateSelfUri(IUrlHelper url, string itemUri, string templateName);
    }
}
