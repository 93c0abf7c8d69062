/*
 * Exposes versioned REST endpoints that read, create, update and delete groups. Reads go through
 * Manager, while writes and the caller's role checks go through _norneniaWCF. Get, update and
 * delete first call CheckForGroupAuthorization, which throws a 403 ApiException when the caller is
 * neither a tenant admin nor root and does not own the group, or when the group is outside the
 * caller's tenant. Create does its own tenant check inline. GetGroup adds hypermedia links only
 * when the Accept header's hateoas suffix is detected.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.Common;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using inPoint.Core.API.Shared;
using inPoint.Core.SDK.ApiErrors;
using Nornenia.WCF;
using workplace.server.usermodule;
using static inPoint.Core.SDK.Shared.Extensions;
using static inPoint.Core.SDK.Shared.LoggingEvents;

namespace inPoint.Core.API.Groups
{
    [Produces("application/json", "application/json+hateoas")]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/groups")]
    [ApiController]
    [ApiAuthorize]
    public class GroupsController : Controller
    {
        private readonly ILogger                        _logger;
        /// <summary>
        /// Answers the IsRoot and IsTenantAdmin role questions and performs the group create,
        /// update and delete calls.
        /// </summary>
        private readonly INorneniaWCF                        _norneniaWCF;
        /// <summary>
        /// Supplies the Id and TenantId that are compared against a group's owner and tenant.
        /// </summary>
        private readonly IPrincipalInfo                 _currentUser;
        private readonly IUnifyWcf                      _unifyWCF;

        public GroupsController(ILogger<GroupsController> logger, IPrincipalInfo currentUser, INorneniaWCF norneniaWCF,
            IUnifyWcf unifyWCF)
        {
            _logger          = logger;
            _currentUser     = currentUser;
            _norneniaWCF          = norneniaWCF;
            _unifyWCF        = unifyWCF;
        }

        /// <summary>
        /// Returns a specific group along with its definition
        /// </summary>
        /// <param name="id">group ID</param>
        [ProducesResponseType(typeof(GroupResultDTO), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [HttpGet("{id}", Name = "GetGroup")]
        public async Task<GroupResultDTO> GetGroup([Required] int id, [FromHeader(Name = "Accept")] string accept)
        {
            LogInformation(_logger, LogGroupId, "GetGroup called - GroupId: {GroupId}", id);

            // Authorization runs before the details are fetched, so a forbidden caller gets a 403
            // instead of group data. The check loads the group once, and the private GetGroup
            // loads it again.
            CheckForGroupAuthorization(true, id);

            Response.StatusCode = 200;

            // Task.FromResult only wraps a result that is computed synchronously, so no work runs
            // asynchronously here.
            return await Task.FromResult(GetGroup(id, accept.HasHateoasSuffix()));
        }

        private GroupResultDTO GetGroup(int id, bool addLinks)
        {
            // The details object returned by Manager is cast to the DTO so that links can be
            // attached to it.
            var group = (GroupResultDTO)Manager.GetGroupDetailsById(id);

            if (addLinks)
            {
                group.links = Hateoas.GetGroupLinks(Url, id);
            }

            return group;
        }

        /// <summary>
        /// Creates a new group
        /// </summary>
        [ProducesResponseType(typeof(int), 201)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [HttpPost(Name = "CreateGroup")]
        public async Task<ActionResult<int>> CreateGroup([FromBody, Required] GroupRequestDTO request)
        {
            LogInformation(_logger, LogGroupCreate, "CreateGroup called - Request: {Request}", request.ToStringEx());

            // Root may create a group in any tenant. For example, a non-root caller in tenant 5
            // who sends TenantId 7 gets a 403.
            if (!_norneniaWCF.IsRoot() && _currentUser.TenantId != request.TenantId)
                throw new ApiException(TenantAdminApiUpdateForbiddenId, 403,
                    "Insufficient rights (not my tenant)");

            var result = _norneniaWCF.GroupCreate(request.TenantId, request.Name, request.Description,
                request.Email);

            // Produces a 201 response whose Location header points at the GetGroup route for the
            // new Id, with the created result as the body.
            var response = await Task.FromResult(CreatedAtRoute("GetGroup", new { result.Id }, result));

            return response;
        }

        /// <summary>
        /// Updates a specific group based on id
        /// </summary>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [HttpPut("{id}", Name = "UpdateGroup")]
        public async Task<bool> UpdateGroup([Required] int id, [FromBody, Required] GroupRequestDTO request)
        {
            LogInformation(_logger, LogGroupUpdate, "UpdateGroup called - GroupId: {GroupId}", id);

            // The id from the route is used, not any id in the body. Passing these details to the
            // check also makes the requested TenantId go through the tenant comparison.
            var groupDetails = request.ToGroupDetails(id);

            CheckForGroupAuthorization(true, id, groupDetails);

            var updated = _norneniaWCF.GroupUpdate(groupDetails);

            var location = Url.Link("GetGroup", new { id });
            // Adds a Location header pointing at the updated group even though the status stays
            // 200.
            Response.Headers.Add("Location", location);

            Response.StatusCode = 200;

            return await Task.FromResult(updated ? true : false);
        }

        /// <summary>
        /// Deletes a specific group
        /// </summary>
        /// <param name="id">group ID</param>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [HttpDelete("{id}", Name = "DeleteGroup")]
        public async Task<bool> DeleteGroup([Required] int id)
        {
            LogInformation(_logger, LogGroupDelete, "DeleteGroup called - GroupId: {GroupId}", id);

            CheckForGroupAuthorization(true, id);

            // The delete call's return value is not read, so any run that does not throw reports
            // true.
            _norneniaWCF.GroupDelete(id);

            Response.StatusCode = 200;

            return await Task.FromResult(true);
        }

        internal void CheckForGroupAuthorization(bool throwApiException, int? requestGroupId = null, GroupDetails requestGroup = null)
        {
            var isTenantAdmin = _norneniaWCF.IsTenantAdmin();

            GroupDetails existingGroup = null;
            // When no id is given, existingGroup stays null. The ownership check is then skipped,
            // and only requestGroup's tenant is compared.
            if (requestGroupId != null)
            {
                existingGroup = Manager.FindGroupDetailsById(requestGroupId.Value);
            }

            //We have to check ownership only if caller is not TenantAdmin (he can change anything in his
            //tenant) and caller is not Root (he can change everything).

            if (!isTenantAdmin && !_norneniaWCF.IsRoot() && existingGroup!=null)
            {
                //Ordinary user have to be owner the group
                if (existingGroup.OwnerUserId != _currentUser.Id)
                    throw new ApiException(TenantAdminApiUpdateForbiddenId, 403,
                        "Insufficient rights (not owner)");
            }

            // The tenant check is skipped only for a root caller who is not a tenant admin. A root
            // tenant admin is still held to their own tenant, and so is an ordinary user who
            // passed the ownership check.
            if (isTenantAdmin || !_norneniaWCF.IsRoot())
            {
                // The stored group and the requested details are each checked, so an update cannot
                // move a group from the caller's tenant into another tenant.
                if ((existingGroup != null && _currentUser.TenantId != existingGroup.TenantId) ||
                    (requestGroup!=null && _currentUser.TenantId != requestGroup.TenantId))
                        throw new ApiException(TenantAdminApiUpdateForbiddenId, 403,
                            "Insufficient rights (not my tenant)");
            }
        }
    }
}
