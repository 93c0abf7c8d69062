using Microsoft.AspNetCore.Mvc;
using Nornenia.Unify.CommonItemURI;
using ItemURI = Nornenia.API.ItemURI;

namespace inPoint.Core.API.Shared.DTOConverter
{
    /// <summary>
    /// Object providing information for building hateoas links.
    /// </summary>
    public class HateoasBuilderV1 : IHateoasBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HateoasBuilderV1"/>
        /// </summary>
        public HateoasBuilderV1()
        {
        }

        #region Implementations Of <see cref="HateoasBuilderV1"/>
        /// <summary>
        /// Returns an array of Document links.
        /// </summary>
        /// <param name="url">Object to get link format.</param>
        /// <param name="itemUri">URI of item to generate link from.</param>
        /// <returns>Returns a list of links based on the provided object and <paramref name="itemUri"/></returns>
        public Hateoas[] GetDocumentLinks(IUrlHelper url, string itemUri)
        {
            // Without an IUrlHelper no route can be resolved, so null is returned instead of an
            // empty array. Callers must accept null links.
            if (url == null)
            {
                return null;
            }

            // CoreDocumentsController_V1:
            // http://localhost/archive/api/v1/documents/{itemUri}
            return new Hateoas[] {
                // self
                new Hateoas(url.Link("RouteLinks_DocumentsController_ByUri", new { itemUri }),"self"),
                // create
                new Hateoas(url.Link("RouteLinks_CoreDocumentsController_V1_CreateDocument", new { itemUri }),"create"),
                // update
                new Hateoas(url.Link("RouteLinks_CoreDocumentsController_V1_UpdateDocument", new { itemUri }),"update")
            };
        }

        /// <summary>
        /// Returns an array of Folder links.
        /// </summary>
        /// <param name="url">Object to get link format.</param>
        /// <param name="itemUri">URI of item to generate link from.</param>
        /// <returns>Returns a list of links based on the provided object and <paramref name="itemUri"/></returns>
        public Hateoas[] GetFolderLinks(IUrlHelper url, string itemUri)
        {
            if (url == null)
            {
                return null;
            }

            // CoreFoldersController_V1:
            // http://{machinename}/archive/api/v1/Folders/{itemUri}
            Hateoas schemaLink = new Hateoas(url.Link("RouteLinks_FoldersController_ByUri", new { itemUri }), "self");

            // The item URI is parsed into levels to find the parent. A root-level URI has zero
            // levels and gets only a self link.
            ItemURI formattedItemUri = new ItemURI(itemUri);

            if (formattedItemUri.GetLevelCount() <= 0)
            {
                return new Hateoas[] { schemaLink };
            }

            // GetUri(count - 1) rebuilds the URI with one level fewer, giving the parent folder.
            // For example, a URI with 3 levels yields its 2-level prefix.
            itemUri = formattedItemUri.GetUri(formattedItemUri.GetLevelCount() - 1);

            Hateoas parentLink = new Hateoas(url.Link("RouteLinks_FoldersController_ByUri", new { itemUri }), "parent");

            return new Hateoas[]
            {
                // self and parent
                schemaLink, parentLink
            };
        }

        /// <summary>
        /// Returns an array of User links.
        /// </summary>
        /// <param name="url">Object to get link format.</param>
        /// <param name="id">The id of the user.</param>
        /// <returns>Returns a list of links based on the provided object and <paramref name="id"/></returns>
        public Hateoas[] GetUserLinks(IUrlHelper url, int id)
        {
            if (url == null)
            {
                return null;
            }

            // CoreUsersController_V1:
            // http://{machinename}/archive/api/v1/users/{id}
            return new Hateoas[] {
                // self
                new Hateoas(url.Link("RouteLinks_CoreUsersController_V1_User", new { id }), "self"),
                // update
                new Hateoas(url.Link("RouteLinks_CoreUsersController_V1_UpdateUser", new { id }), "update")
            };
        }

        /// <summary>
        /// Returns an array of Group links.
        /// </summary>
        /// <param name="url">Object to get link format.</param>
        /// <param name="id">The id of the group.</param>
        /// <returns>Returns a list of links based on the provided object and <paramref name="id"/></returns>
        public Hateoas[] GetGroupLinks(IUrlHelper url, int id)
        {
            if (url == null)
            {
                return null;
            }

            // CoreUsersController_V1:
            // http://{machinename}/archive/api/v1/groups/{id}
            return new Hateoas[] {
                // self
                new Hateoas(url.Link("RouteLinks_CoreGroupsController_V1_Group", new { id }), "self")
            };
        }

        /// <summary>
        /// Returns an array of Reminder links.
        /// </summary>
        /// <param name="url">Object to get link format.</param>
        /// <param name="id">The id of the reminder.</param>
        /// <returns>Returns a list of links based on the provided object and <paramref name="id"/></returns>
        public Hateoas[] GetReminderLinks(IUrlHelper url, int id)
        {
            if (url == null)
            {
                return null;
            }
            
            // CoreRemindersController_V1:
            // http://archive/api/v1/users/me/reminders/{id}
            return new Hateoas[] {
                // self
                new Hateoas(url.Link("RouteLinks_CoreUsersController_V1_Reminder", new { id }), "self")
            };
        }

        /// <summary>
        /// Returns an array of FolderTemplate links.
        /// </summary>
        /// <param name="url">Object to get link format.</param>
        /// <param name="itemUri">The item URI of the folder template.</param>
        /// <param name="templateName">The name of the template.</param>
        /// <returns>Returns a list of links based on the provided object and <paramref name="itemUri"/> and <paramref name="templateName"/></returns>
        public Hateoas[] GetFolderTemplateLinks(IUrlHelper url, string itemUri, string templateName)
        {
            if (url == null)
            {
                return null;
            }

            // GetFolderTemplateLinks_V1:
            // http://archive/api/v1/folders/{itemUri}/templates/{templateName}
            return new Hateoas[] {
                // self
                new Hateoas(FolderTemplateSelfUri(url, itemUri, templateName), "self")
            };
        }
        /// <summary>
        /// Gets a self <see cref="Hateoas"/> Uri based on the parameters provided.
        /// </summary>
        /// <param name="url">Object to get link format.</param>
        /// <param name="itemUri">The item URI of the folder template.</param>
        /// <param name="templateName">The name of the template.</param>
        /// <returns>Returns a uri based on the provided object and <paramref name="itemUri"/> and <paramref name="templateName"/></returns>
        public string FolderTemplateSelfUri(IUrlHelper url, string itemUri, string templateName)
        {
            // Get_V1:
            // http://archive/api/v1/folders/{itemUri}/templates/{templateName}
            return url.Link("Get_html_V1", new { itemUri, templateName });
        }
        #endregion
    }
}
