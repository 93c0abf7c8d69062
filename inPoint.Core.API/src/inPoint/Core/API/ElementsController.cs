using System.ComponentModel.DataAnnotations;
using inPoint.Core.API.Folders;
using inPoint.Core.API.Shared;
using Microsoft.AspNetCore.Mvc;

namespace inPoint.Core.API
{
    /// <summary>
    /// Address of an element (folder) by its item URI: answers with a redirect to the folder
    /// summary, so links such as the Location of a folder created from a template stay stable.
    /// </summary>
    [Route("api/v{version:apiVersion}/elements")]
    [ApiController]
    [ApiAuthorize]
    public class ElementsController : Controller
    {
        public const string route_Read = "ReadElement";

        [HttpGet(Name = route_Read)]
        [ProducesResponseType(302)]
        public IActionResult Read([FromQuery, Required] string itemUri)
        {
            return RedirectToRoute(nameof(FoldersController.GetFolderSummary), new { itemUri });
        }
    }
}
