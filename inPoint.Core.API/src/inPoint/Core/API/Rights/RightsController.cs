using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using inPoint.Core.API.Shared;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;

namespace inPoint.Core.API.Rights {
    [Route("api/v{version:apiVersion}/rights")]
    [ApiController]
    [ApiAuthorize]
    [Produces("application/json")]
    public partial class RightsController: Controller {
        private readonly ILogger  logger;
        private readonly IUnifyWcf unifyWCF;

        public RightsController(ILogger<RightsController> logger, IUnifyWcf unifyWCF) {
            this.logger   = logger;
            this.unifyWCF = unifyWCF;
        }

        /// <summary>
        /// Gets the rights of the item with the specified URI.
        /// </summary>
        /// <remarks>
        /// This endpoint supports conditional HTTP GET requests. You may pass the ETag value in the 'If-None-Match' header
        /// to receive '304 Not Modified' if the resource has not changed. This endpoint also returns and ETag in the response
        /// headers that can be later used in mentioned scenario.
        /// </remarks>
        /// <response code="200">Item rights retrieved successfully.</response>
        /// <response code="304">Not modified.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Credentials are required to access this resource.</response>
        /// <response code="403">You are not authorized to access this resource.</response>
        /// <response code="500">Internal server error during operation.</response>
        [ProducesResponseType(typeof(List<ItemRight>), 200)]
        [ProducesResponseType(304)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [Obsolete("This method was replaced with GetSecurityItem! Will be removed after 2021.2!", true)]
        [HttpGet(Name = "GetSecurity")]
        public IActionResult GetSecurity([Required] [ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Valid)] string itemUri) {
            logger.LogInformation(LoggingEvents.HTTP.Get, "Get item rights for '{ItemUri}'.", itemUri.ToStringEx());
            var rights              = unifyWCF.SecurityGetRights(itemUri);

            if(Request.Headers.ContainsKey(HeaderNames.IfNoneMatch)) {
                // The tag is the invariant-culture string of the rights' hash code, so a GET and a
                // later PATCH compare equal only while the rights hash the same; Contains matches
                // one header value exactly, so a quoted tag or a comma-joined list in one header
                // line does not match.
                if(Request.Headers[HeaderNames.IfNoneMatch].Contains(rights.HashCodeIfNotNull().ToString(CultureInfo.InvariantCulture))) {
                    // Not-modified is raised as an exception, so no ETag header is written and the
                    // rights are not returned on this path.
                    throw ApiException.NotModifiedInfo(LoggingEvents.HTTP.Get, "Item rights not modified!");
                }
            }

            // The rights already read are passed in so the tag in the response matches the list
            // that was checked against If-None-Match, with no second read.
            return Ok(SetEtagHeaders(itemUri: itemUri, setEtagResponseHeader: true, rights: rights));
        }

        /// <summary>
        /// Sets the rights of the item with the specified URI.
        /// </summary>
        /// <remarks>
        ///   <p>This endpoint supports conditional HTTP PATCH requests.
        /// You may pass the ETag value in the 'If-Match' header to ensure only the version known
        /// to the client is replaced.</p>
        /// </remarks>
        /// <response code="201">Item security changed successfully.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Credentials are required to access this resource.</response>
        /// <response code="403">You are not authorized to access this resource.</response>
        /// <response code="412">A supplied precondition evaluated to false.</response>
        /// <response code="500">Internal server error during operation.</response>
        [ProducesResponseType(typeof(List<ItemRight>), 201)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(ApiError), 412)]
        [Obsolete("This method was replaced with SetSecurityItem! Will be removed after 2021.2!", true)]
        [HttpPatch(Name = "SetSecurity")]
        public IActionResult SetSecurity([Required] [ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Valid)] [FromQuery] string itemUri, [Required] [FromBody] List<ItemRight> rights, [FromQuery] bool removeChildrenRights) {
            logger.LogInformation(LoggingEvents.HTTP.Patch, "Setting rights for item '{ItemUri}' to '{Rights}' RemoveChildren: '{RemoveChildren}'.", itemUri.ToStringEx(), rights.ToStringEx(), removeChildrenRights);
            if(Request.Headers.ContainsKey(HeaderNames.IfMatch)) {
                // Current rights are read only when If-Match is present; without the header the
                // write goes ahead unconditionally.
                var currentRights = unifyWCF.SecurityGetRights(itemUri);

                if(!Request.Headers[HeaderNames.IfMatch].Contains(currentRights.HashCodeIfNotNull().ToString(CultureInfo.InvariantCulture))) {
                    throw ApiException.IfMatchError(LoggingEvents.HTTP.Patch, "The supplied ETag is not up-to-date. Check the ETag of the item rights by querying it with GET first!");
                }
            }

            // Nothing locks the item between the If-Match check and this write, so a change made
            // in between is not detected.
            unifyWCF.SecuritySetRights(itemUri, rights, removeChildrenRights);

            // Rights are read back after the write, so the returned list and tag reflect what the
            // service stored rather than the request body.
            return StatusCode(201, SetEtagHeaders(itemUri: itemUri, setEtagResponseHeader: true));
        }

        /// <summary>
        /// Returns the rights and optionally adds their hash as the ETag; when rights is null it
        /// reads them from the service, which costs one more call.
        /// </summary>
        private List<ItemRight> SetEtagHeaders(string itemUri, bool setEtagResponseHeader, List<ItemRight> rights = null) {
            if(rights == null) {
                rights = unifyWCF.SecurityGetRights(itemUri);
            }

            if(setEtagResponseHeader) {
                // Headers.Add throws if an ETag is already present, so this must run at most once
                // per response.
                Response.Headers.Add(HeaderNames.ETag, rights.HashCodeIfNotNull().ToString(CultureInfo.InvariantCulture));
            }

            return rights;
        }

        /// <summary>
        /// Gets the rights of the item with the specified URI.
        /// </summary>
        /// <remarks>
        /// This endpoint supports conditional HTTP GET requests. You may pass the ETag value in the 'If-None-Match' header
        /// to receive '304 Not Modified' if the resource has not changed. This endpoint also returns and ETag in the response
        /// headers that can be later used in mentioned scenario.
        /// </remarks>
        /// <response code="200">Item rights retrieved successfully.</response>
        /// <response code="304">Not modified.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Credentials are required to access this resource.</response>
        /// <response code="403">You are not authorized to access this resource.</response>
        /// <response code="500">Internal server error during operation.</response>
        [ProducesResponseType(typeof(List<ItemRightDTO>), 200)]
        [ProducesResponseType(304)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [HttpGet("item", Name = "GetSecurityItem")]
        public IActionResult GetSecurityItem([Required] [ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Valid)] string itemUri) {
            logger.LogInformation(LoggingEvents.HTTP.Get, "Get item rights for '{ItemUri}'.", itemUri.ToStringEx());
            // Rights are converted to DTOs before hashing, so this endpoint's tag is taken from
            // the DTO list, not from the raw rights used by the older endpoint.
            var itemRights        = unifyWCF.SecurityGetRights(itemUri);
            var rights            = new List<ItemRightDTO>();
            foreach(var itemRight in itemRights) {
                rights.Add(new ItemRightDTO(itemRight));
            }

            if(Request.Headers.ContainsKey(HeaderNames.IfNoneMatch)) {
                // A tag from the older endpoint is therefore not expected to match here.
                if(Request.Headers[HeaderNames.IfNoneMatch].Contains(rights.HashCodeIfNotNull().ToString(CultureInfo.InvariantCulture))) {
                    throw ApiException.NotModifiedInfo(LoggingEvents.HTTP.Get, "Item rights not modified!");
                }
            }

            return Ok(SetItemEtagHeaders(itemUri: itemUri, setEtagResponseHeader: true, rights: rights));
        }

        /// <summary>
        /// Sets the rights of the item with the specified URI.
        /// </summary>
        /// <remarks>
        ///   <p>This endpoint supports conditional HTTP PATCH requests.
        /// You may pass the ETag value in the 'If-Match' header to ensure only the version known
        /// to the client is replaced.</p>
        /// </remarks>
        /// <response code="201">Item security changed successfully.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Credentials are required to access this resource.</response>
        /// <response code="403">You are not authorized to access this resource.</response>
        /// <response code="412">A supplied precondition evaluated to false.</response>
        /// <response code="500">Internal server error during operation.</response>
        [ProducesResponseType(typeof(List<ItemRightDTO>), 201)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [ProducesResponseType(typeof(ApiError), 412)]
        [HttpPatch("item", Name = "SetSecurityItem")]
        public IActionResult SetSecurityItem([Required] [ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Valid)] [FromQuery] string itemUri, [Required] [FromBody] List<ItemRightDTO> rights, [FromQuery] bool removeChildrenRights) {
            logger.LogInformation(LoggingEvents.HTTP.Patch, "Setting rights for item '{ItemUri}' to '{Rights}' RemoveChildren: '{RemoveChildren}'.", itemUri.ToStringEx(), rights.ToStringEx(), removeChildrenRights);
            if(Request.Headers.ContainsKey(HeaderNames.IfMatch)) {
                // The If-Match check hashes the DTO list, the same form GetSecurityItem issues its
                // tag from.
                var currentRights = SetItemEtagHeaders(itemUri: itemUri, setEtagResponseHeader: false);

                if(!Request.Headers[HeaderNames.IfMatch].Contains(currentRights.HashCodeIfNotNull().ToString(CultureInfo.InvariantCulture))) {
                    throw ApiException.IfMatchError(LoggingEvents.HTTP.Patch, "The supplied ETag is not up-to-date. Check the ETag of the item rights by querying it with GET first!");
                }
            }

            // DTOs are converted back one by one in request order; an empty body gives an empty
            // list that is passed on unchanged.
            var itemRights        = new List<ItemRight>();
            foreach(var right in rights) {
                itemRights.Add(right.GetItemRight());
            }
            unifyWCF.SecuritySetRights(itemUri, itemRights, removeChildrenRights);

            // The response tag is computed from the DTO list read back after the write.
            return StatusCode(201, SetItemEtagHeaders(itemUri: itemUri, setEtagResponseHeader: true));
        }

        /// <summary>
        /// DTO counterpart of SetEtagHeaders; a null rights argument triggers a fresh read and
        /// conversion.
        /// </summary>
        private List<ItemRightDTO> SetItemEtagHeaders(string itemUri, bool setEtagResponseHeader, List<ItemRightDTO> rights = null) {
            if(rights == null) {
                var itemRights        = unifyWCF.SecurityGetRights(itemUri);
                rights                = new List<ItemRightDTO>();
                foreach(var itemRight in itemRights) {
                    rights.Add(new ItemRightDTO(itemRight));
                }
            }

            if(setEtagResponseHeader) {
                Response.Headers.Add(HeaderNames.ETag, rights.HashCodeIfNotNull().ToString(CultureInfo.InvariantCulture));
            }

            return rights;
        }
    }
}
