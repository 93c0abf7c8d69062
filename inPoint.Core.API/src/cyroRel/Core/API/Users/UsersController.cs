/*
 * Serves the users REST endpoints: the caller's own details, a single user's details and a user's
 * avatar image. GetUser and GetUserAvatar first call CheckPermissions. That method uses the
 * injected INorneniaWCF tenant-admin and root checks and the injected current principal to decide
 * whether the caller may see the target user, and throws a 403 ApiException if not. Details come
 * from the user module manager through GetUserDetails. It adds HATEOAS links only when
 * Hateoas.HasHateoasSuffix reports that the Accept header carries the hateoas suffix.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.Mime;
using System.Threading.Tasks;
using inPoint.Core.API.Shared;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.WCF;

namespace inPoint.Core.API.Users
{
    /// <summary>
    /// All actions share the versioned route prefix api/v{version}/users, and the class-level
    /// ApiAuthorize applies to each of them.
    /// </summary>
    [ApiController]
    [Route("api/v{version:apiVersion}/users")]
    [ApiAuthorize]
    public class UsersController : Controller
    {
        private readonly ILogger<UsersController> _logger;
        /// <summary>
        /// The calling principal; CheckPermissions compares its Id and TenantId against the target
        /// user, and WhoAmI reads its Id directly.
        /// </summary>
        private readonly IPrincipalInfo _currentUser;
        /// <summary>
        /// Answers the IsTenantAdmin and IsRoot questions about the caller that decide which branch
        /// of CheckPermissions applies.
        /// </summary>
        private readonly INorneniaWCF _norneniaWCF;
        private readonly Nornenia.Unify.WCF.IUnifyWcf _unifyWCF;

        public UsersController(ILogger<UsersController> logger, IPrincipalInfo currentUser, INorneniaWCF norneniaWCF, Nornenia.Unify.WCF.IUnifyWcf unifyWCF)
        {
            _logger = logger;
            _currentUser = currentUser;
            _norneniaWCF= norneniaWCF;
            _unifyWCF = unifyWCF;
        }

        /// <summary>
        /// Returns details for currently logged in user
        /// </summary>
        /// <returns>UserResultDTO</returns> 
        [Produces("application/json", "application/json+hateoas")]
        [HttpGet("whoAmI", Name = nameof(WhoAmI))]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(UserResultDTO), StatusCodes.Status200OK)]    
        public ActionResult<UserResultDTO> WhoAmI([FromHeader(Name = "Accept")] string accept)
        {
            _logger.LogInformation(LoggingEvents.LOGINFO, ResourceString.Localized(CyroRelCoreAPIStringsResources.LogGetDetailsForCurrentlyLoggedUser));
            // There is no CheckPermissions call here, because the id comes from the caller's own
            // principal rather than from the request.
            UserResultDTO result = GetUserDetails(_currentUser.Id, Hateoas.HasHateoasSuffix(accept));
            return Ok(result);
        }

        /// <summary>
        /// Throws a 403 ApiException when the caller may not act on the user given by userId or
        /// principalInfo, and returns normally otherwise. With fail set to false, every caller that
        /// is neither tenant admin nor root is rejected. With fail true, such a caller gets through
        /// only for their own id or when no user was found for userId.
        /// </summary>
        internal void CheckPermissions(bool fail, int? userId = null, UserDetails principalInfo = null)
        {
            var isTenantAdmin = _norneniaWCF.IsTenantAdmin();
            UserDetails userinfo = null;
            // The target user is loaded only when an id is given; with a null userId, only
            // principalInfo takes part in the tenant check below.
            if (userId != null)
            {
                userinfo = workplace.server.usermodule.Manager.FindUserDetailsById(userId.Value, null, null);
            }

            // Tenant admins and root skip this ownership check. Example: a plain caller with Id 5
            // requesting user 7 gets userinfo with Id 7; since 5 differs from 7, a 403 is thrown.
            // Requesting user 5 passes.
            if (!isTenantAdmin && !_norneniaWCF.IsRoot())
            {
                if (!fail || (userinfo != null && _currentUser.Id != ((PrincipalInfo)userinfo).Id))
                {
                    throw new ApiException(LoggingEvents.AUTHENTICATION, StatusCodes.Status403Forbidden, ResourceString.Localized(CyroRelCoreAPIStringsResources.AuthorizationFail));
                }
            }

            // A tenant admin is held to their own tenant, so a caller in tenant 3 asking for a
            // user in tenant 4 gets a 403. A root caller who is not a tenant admin passes both
            // blocks unchecked.
            if (isTenantAdmin)
            {
                if ((userinfo != null && _currentUser.TenantId != ((PrincipalInfo)userinfo).TenantId)
                    || (principalInfo != null && _currentUser.TenantId != ((PrincipalInfo)principalInfo).TenantId))
                {
                    throw new ApiException(LoggingEvents.AUTHENTICATION, StatusCodes.Status403Forbidden, ResourceString.Localized(CyroRelCoreAPIStringsResources.AuthorizationFail));
                }
            }
        }

        /// <summary>
        /// Will retrieve detailed information about a single user.
        /// </summary>
        [Produces("application/json", "application/json+hateoas")]
        [HttpGet("{id}", Name = nameof(GetUser))]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(UserResultDTO), StatusCodes.Status200OK)]
        public async Task<ActionResult<UserResultDTO>> GetUser([Required] int id, [FromHeader(Name = "Accept")] string accept)
        {
            _logger.LogInformation(LoggingEvents.LOGINFO, ResourceString.Localized(CyroRelCoreAPIStringsResources.LogGetDetailsForSingleUser), id);

            // The permission check runs before the detail lookup, so a rejected caller never
            // reaches the user module manager.
            CheckPermissions(true, id);

            UserResultDTO userDetail = GetUserDetails(id, Hateoas.HasHateoasSuffix(accept));

            // GetUserDetails is synchronous; Task.FromResult only wraps the finished result, so
            // the await completes at once.
            return await Task.FromResult(Ok(userDetail));
        }

        /// <summary>
        /// Return user avatar image
        /// </summary>
        [Produces("image/jpeg")]
        [HttpGet("avatar/{id}", Name = nameof(GetUserAvatar))]
        [ProducesResponseType(typeof(FileContentResult), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        public async Task<IActionResult> GetUserAvatar([Required] int id)
        {
            _logger.LogInformation(LoggingEvents.LOGINFO, ResourceString.Localized(CyroRelCoreAPIStringsResources.LogGetAvatarForUser), id);
            CheckPermissions(true, id);
            // The manager call runs synchronously; its array is wrapped by Task.FromResult only
            // after it returns.
            byte[] icon = await Task.FromResult(workplace.server.usermodule.UserModule.instance().manager().GetUserAvatar(id));
            // A null or zero-length array means the user has no avatar, which is answered with 204
            // and no body.
            if(icon == null || icon.Length == 0)
            {
                return NoContent();
            }

            Response.StatusCode = 200;
            // The bytes are labelled image/jpeg with file name icon.jpg without being inspected.
            return File(icon, "image/jpeg", "icon.jpg");
        }

        /// <summary>
        /// Creates an User
        /// </summary>
        [Produces("application/json", "application/json+hateoas")]
        [HttpPost(Name = nameof(CreateUser))]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status501NotImplemented)]
        [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(int))]
        public async Task<ActionResult<int>> CreateUser([Required][FromBody]UserRequestDTO request)
        {
            throw new ApiException(default(LoggingEvents), StatusCodes.Status501NotImplemented, "" );
        }

        /// <summary>
        /// Updates an User
        /// </summary>
        [Produces("application/json", "application/json+hateoas")]
        [HttpPut("{id}", Name = nameof(UpdateUser))]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status501NotImplemented)]
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        public async Task<ActionResult<bool>> UpdateUser([Required] int id, [FromBody][Required] UserRequestDTO request)
        {
            throw new ApiException(default(LoggingEvents), StatusCodes.Status501NotImplemented, "");
        }

        /// <summary>
        /// Deletes User
        /// </summary>
        [Produces("application/json", "application/json+hateoas")]
        [HttpDelete("{id}", Name = nameof(DeleteUser))]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiError), StatusCodes.Status501NotImplemented)]
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        public async Task<ActionResult<bool>> DeleteUser([Required] int id)
        {
            throw new ApiException(default(LoggingEvents), StatusCodes.Status501NotImplemented, "");
        }

        /// <summary>
        /// Loads a user's details through the user module manager and casts them to UserResultDTO.
        /// When hateoas is true, it fills links from Hateoas.GetUserLinks using this controller's
        /// Url helper and the same id. WhoAmI and GetUser both use it, so they return the same
        /// shape.
        /// </summary>
        private UserResultDTO GetUserDetails(int id, bool hateoas)
        {
            UserResultDTO userDetail = (UserResultDTO)workplace.server.usermodule.Manager.GetUserDetailsById(id, null, null);

            if (hateoas)
            {
                userDetail.links = Hateoas.GetUserLinks(Url, id);
            }

            return userDetail;
        }


    }
}
