/*
 * Admin endpoints for users and their local login data: WhoAmI, create, patch, find, soft delete
 * and undelete of users, plus create, read, patch and delete of a user's local login info, and a
 * principal search. Rights checks run first, through CheckAccess (directly or via
 * CheckUserAccess): root passes, a tenant admin passes only within its own tenant, and any other
 * caller is refused unless a condition lets it act on itself. Writes that touch several rows open
 * one connection from ConfigurationFileManager and one transaction, pass both to every read and
 * write, and commit only at the end. An ApiException thrown on the way returns before Commit, so
 * nothing of that transaction is committed.
 */
using inPoint.Core.AdminAPI.Shared;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using System.Linq;
using wpcommon;

namespace inPoint.Core.AdminAPI.Users
{
	[AdminApiAuthorize]
	[Route("admin/v{version:apiVersion}/users")]
	[Produces("application/json+hateoas", "application/json")]
	[ApiController]
	public class UsersController
		: Controller
	{
		///////////////////////////////////////////////////////////////////
		//----- Class: UsersController

		#region Fields

		private readonly ILogger<UsersController> _logger;
		/// <summary>
		/// Module manager used for the login info and delete state calls; UpdateUser instead
		/// reaches the manager through UserModule.instance().
		/// </summary>
		private readonly workplace.server.usermodule.Manager _userModuleManager;
		/// <summary>
		/// Holds the injected service only when it is a NorneniaWCF (the "as" cast gives null
		/// otherwise); its current user and IsRoot/IsTenantAdmin drive every access check.
		/// </summary>
		private readonly NorneniaWCF _norneniaWCF;
		private readonly IUnifyWcf _unifyService;
		#endregion

		#region Constructors

		public UsersController(
			ILogger<UsersController> logger,
			workplace.server.usermodule.Manager userModule,
			INorneniaWCF norneniaWcf,
			IUnifyWcf unifyWcf)
		{
			_logger = logger;
			_userModuleManager = userModule;
			_norneniaWCF = norneniaWcf as NorneniaWCF;
			_unifyService = unifyWcf;
		}

		#endregion

		#region Public methods section

		[ProducesResponseType(typeof(Core.SDK.ApiErrors.ApiError), 401)]
		[HttpGet("whoAmI", Name = "AdminWhoAmI")]
		[ProducesResponseType(typeof(Core.SDK.ApiErrors.ApiError), 500)]
		[ProducesResponseType(typeof(UserDetails), 200)]
		[Produces("application/json")]
		public ActionResult<UserDetails> WhoAmI()
		{
			_logger.LogInformation(LoggingEvents.CORE_GET_ITEM_WARNING, "WhoAmI");

			// Id of the caller as the service knows it; the full details are then read by that id.
			int whoAmI = _norneniaWCF.CurrentNorneniaUser.Id.Value;
			UserDetails norneniaUser = NorneniaWCF.GetUser(whoAmI);

			return Ok(norneniaUser);
		}

		/// <summary>
		/// Creates new user
		/// </summary>
		[HttpPost(Name = "AdminCreateUser")]
		public ActionResult<UserDetails> CreateUser(UserDetails newUser)
		{
			if (newUser is null)
			{
				throw new ArgumentNullException(nameof(newUser));
			}

			// A new user must not carry an id; any non-zero Id, e.g. 5, is refused with an
			// ArgumentException naming the property and value.
			if (newUser.Id != 0)
			{
				throw new ArgumentException(
					string.Format(
						"Property {1} of {0} has invalid value {2}",
						nameof(newUser),
						nameof(PrincipalInfo.Id),
						newUser.Id),
					nameof(newUser));
			}

			_logger.LogInformation(LoggingEvents.CORE_CREATE_ITEM_WARNING, "CreateUser(newPrincipal)");

			// A missing TenantId counts as tenant 0, so a tenant admin can only create users in
			// its own tenant, and no condition is passed, so a caller that is neither root nor
			// tenant admin is always refused.
			CheckAccess(
				newUser.TenantId.GetValueOrDefault(),
				"user does not belong to your tenant",
				"user does not have sufficient rights to create the user");

			using (var connection = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					var createdUser = NorneniaWCF.CreateUser(newUser, connection, transaction);
					if (createdUser is null)
					{
						throw new Core.SDK.ApiErrors.ApiException($"{nameof(NorneniaWCF.CreateUser)} return null", LoggingEvents.CORE_CREATE_ITEM_WARNING);
					}

					// The optional login info is created in the same transaction, so a failure
					// there keeps the user row from being committed as well.
					if (!(newUser.ExternalInfo is null))
					{
						newUser.ExternalInfo.UserId = createdUser.Id;
						// A CreatorId of 0 means the user created its own login; with CreatorId
						// equal to UserId the creator lookup in CreateUserLoginInfoInternal is
						// skipped.
						if (newUser.ExternalInfo.CreatorId == 0)
						{
							newUser.ExternalInfo.CreatorId = createdUser.Id;
						}

						createdUser.ExternalInfo = CreateUserLoginInfoInternal(newUser.ExternalInfo, connection, transaction);
					}

					transaction.Commit();

					return Ok(createdUser);
				}
			}
		}

		/// <summary>
		/// Root returns at once. A tenant admin is refused with currentUserMessage when the tenant
		/// differs. Anyone else is refused with expectedUserMessage unless rootCondition is given
		/// and yields false; e.g. in UpdateUser a plain user editing its own id gets false and
		/// passes.
		/// </summary>
		private void CheckAccess(int tenantId, string currentUserMessage, string expectedUserMessage, Func<bool> rootCondition = null)
		{
			if (_norneniaWCF.IsRoot())
			{
				return;
			}

			if (_norneniaWCF.IsTenantAdmin())
			{
				if (_norneniaWCF.CurrentNorneniaUser.TenantId != tenantId)
				{
					throw new Core.SDK.ApiErrors.ApiException(currentUserMessage, LoggingEvents.SERVICE_NOTHING_FOUND_ERROR);
				}
			}
			else if (rootCondition is null || rootCondition())
			{
				throw new Core.SDK.ApiErrors.ApiException(expectedUserMessage, LoggingEvents.SERVICE_NOTHING_FOUND_ERROR);
			}
		}

		/// <summary>
		/// Loads the target user first; a missing user is refused unless the caller is root, who
		/// then goes through CheckAccess with tenant 0 and returns there.
		/// </summary>
		private void CheckUserAccess(int userId, string expectedUserMessage, bool allowSelf = false)
		{
			UserDetails user = NorneniaWCF.GetUser(userId);
			if (user is null && !_norneniaWCF.IsRoot())
			{
				throw new Core.SDK.ApiErrors.ApiException($"user not found by id {userId}", LoggingEvents.CORE_GET_ITEM_WARNING);
			}

			// With allowSelf false the condition is always true, so a plain user is always
			// refused; with allowSelf true a plain user passes only for its own id.
			CheckAccess(
				user?.TenantId ?? 0,
				"user does not belong to your tenant",
				expectedUserMessage,
				() => !allowSelf || _norneniaWCF.CurrentNorneniaUser.Id != userId);
		}

		[HttpPatch("{id}", Name = "AdminUpdateUser")]
		public ActionResult<UserDetails> UpdateUser(
			[Required] int id,
			[Required, FromBody] JsonPatchDocument<UserDetails> patch)
		{
			if (patch is null)
			{
				throw new ArgumentNullException(nameof(patch));
			}

			_logger.LogInformation(LoggingEvents.CORE_UPDATE_ITEM_WARNING, "UpdateUser(id, patch)");

			// Operations other than "replace"; below they are kept to the allowed collection and
			// text properties, while a replace may name any property that is not protected.
			var nonReplaceOperations = patch.Operations.Where(o => !IsOperation(o.op));
			// Id, TenantId, Guid and ExternalInfo may not be touched by any operation, "replace"
			// included.
			if (patch.Operations.Any(o => IsProtectedUserPath(o.path)))
			{
				ModelState.AddModelError(nameof(patch), $"{nameof(patch)} contains unknown operations");

				return BadRequest(ModelState);
			}
			var invalidOperations = nonReplaceOperations.Where(o => !IsAllowedUserPath(o.path)).ToArray();
			if (invalidOperations.Any())
			{
				ModelState.AddModelError(nameof(patch), $"{nameof(patch)} contains invalid operation {invalidOperations.First().op} on path {invalidOperations.First().path}");

				return BadRequest(ModelState);
			}

			using (var connection = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					// The user is read inside the transaction so the access check and the patch
					// see the same row that is later written.
					UserDetails user = NorneniaWCF.GetUser(id, null, connection, transaction);

					if (user is null)
					{
						throw new Core.SDK.ApiErrors.ApiException($"user not found by id {id}", LoggingEvents.CORE_GET_ITEM_WARNING);
					}

					CheckAccess(
						user.TenantId.GetValueOrDefault(),
						"user does not belong to your tenant ",
						"user does not have sufficient rights to edit the user",
						() => (_norneniaWCF.CurrentNorneniaUser.Id != user.Id)); // user can edit itself

					// Patch errors go into ModelState rather than throwing; a bad path or value
					// then returns 400 before anything is written.
					patch.ApplyTo(user, ModelState);

					if (!ModelState.IsValid)
					{
						return BadRequest(ModelState);
					}

					bool userUpdated = workplace.server.usermodule.UserModule
						.instance()
						.manager()
						.UpdateUser(user, connection, transaction);

					if (!userUpdated)
					{
						throw new Core.SDK.ApiErrors.ApiException($"failed to update user by id {id}", LoggingEvents.CORE_UPDATE_ITEM_WARNING);
					}

					// Read back after the update, still inside the transaction, so the response
					// shows the stored values.
					var updatedUser = NorneniaWCF.GetUser(id, null, connection, transaction);

					transaction.Commit();

					return Ok(updatedUser);
				}
			}
		}

		/// <summary>
		/// Find principal by fqdn or guid
		/// </summary>
		[HttpGet(Name = "FindUser")]
		public ActionResult<NorneniaUser> FindUser(
			string fqdn = null,
			Guid? guid = null,
			string email = null)
		{
			// Any of fqdn, guid and email may be given; the id argument is passed as 0 and the
			// lookup is left to the manager.
			return Ok(workplace.server.usermodule.Manager.GetNorneniaUser(fqdn, 0, guid, email));
		}

		/// <summary>
		/// Find user by local id
		/// </summary>
		/// <param name="id">NORNENIA user identifier that is identicak to UserDetails.Id</param>
		[HttpGet("{id}", Name = "GetUserById")]
		public ActionResult<NorneniaUser> GetUserById(
			int id = 0)
		{
			return Ok(workplace.server.usermodule.Manager.GetNorneniaUserById(id));
		}

		/// <summary>
		/// Mark user as deleted
		/// </summary>
		/// <param name="id">NORNENIA user identifier that is identicak to NorneniaUser.Id</param>
		[HttpDelete("{id}", Name = "DisableUser")]
		public ActionResult<bool> DisableUser(
			int id)
		{
			CheckUserAccess(id, "user does not have sufficient rights to delete the user");

			// After the access check the state is changed in the name of the root user;
			// DisableUser and EnableUser differ only in the state they set.
			return Ok(_userModuleManager.SetUserDeleteState(NorneniaUser.GetRootUser(), id, null, null, UserDeletionState.Deleted));
		}

		/// <summary>
		/// Clear user as deleted
		/// </summary>
		/// <param name="id">NORNENIA user identifier that is identicak to NorneniaUser.Id</param>
		[HttpPut("undelete/{id}", Name = "EnableUser")]
		public ActionResult<bool> EnableUser(
			int id)
		{
			CheckUserAccess(id, "user does not have sufficient rights to undelete the user");

			return Ok(_userModuleManager.SetUserDeleteState(NorneniaUser.GetRootUser(), id, null, null, UserDeletionState.NotDeleted));
		}

		[HttpPost("login", Name = "CreateLoginInfo")]
		public ActionResult<UserLocalLoginInfo> CreateLoginInfo(
			[FromBody, Required] UserLocalLoginInfo loginInfo)
		{
			if (loginInfo is null)
			{
				throw new ArgumentNullException(nameof(loginInfo));
			}

			// A plain user may create login info for itself, since allowSelf is true.
			CheckUserAccess(loginInfo.UserId, "user does not have sufficient rights to create the login information", true);

			var createdLoginInfo = CreateUserLoginInfoInternal(loginInfo);

			return Ok(createdLoginInfo);
		}

		/// <summary>
		/// Shared by CreateUser, inside its transaction, and CreateLoginInfo, without connection or
		/// transaction. Checks that the user exists, that a different creator exists, and that no
		/// login info exists yet, then creates the row and reads it back; each failing step throws
		/// an ApiException.
		/// </summary>
		private UserLocalLoginInfo CreateUserLoginInfoInternal(UserLocalLoginInfo loginInfo, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
		{
			var user = NorneniaWCF.GetUser(loginInfo.UserId, connection: connection, transaction: transaction);
			if (user is null)
			{
				throw new Core.SDK.ApiErrors.ApiException(
					$"user not found by id {loginInfo.UserId}",
					LoggingEvents.CORE_GET_ITEM_WARNING);
			}
			if (loginInfo.UserId != loginInfo.CreatorId)
			{
				var creator = NorneniaWCF.GetUser(loginInfo.CreatorId, connection: connection, transaction: transaction);
				if (creator is null)
				{
					throw new Core.SDK.ApiErrors.ApiException(
						$"creator not found by id {loginInfo.CreatorId}",
						LoggingEvents.CORE_GET_ITEM_WARNING);
				}
			}
			// Only one local login record per user; an existing one is refused rather than
			// overwritten.
			var userExternalInfo = _userModuleManager.GetUserLocalLoginInfo(loginInfo.UserId, connection: connection, transaction: transaction);
			if (!(userExternalInfo is null))
			{
				throw new Core.SDK.ApiErrors.ApiException(
					$"login information for user {user.DisplayName} has been already created by {loginInfo.CreatorId}",
					LoggingEvents.CORE_GET_ITEM_WARNING);
			}

			bool result = _userModuleManager.CreateUserLocalLoginInfo(loginInfo.UserId,
				loginInfo.CreatorId,
				loginInfo.EmailConfirmed,
				loginInfo.LockoutEnabled,
				loginInfo.LockoutEnd,
				loginInfo.PasswordHash,
				loginInfo.SecurityStamp,
				loginInfo.TwoFactorEnabled,
				loginInfo.TwoFactorRecoveryCodes,
				loginInfo.TwoFactorKey,
				loginInfo.AccessFailedCount,
				loginInfo.LoginToken,
				connection,
				transaction);
			if (!result)
			{
				throw new Core.SDK.ApiErrors.ApiException(
					$"failed to create login information for user {user.DisplayName} by {loginInfo.CreatorId}",
					LoggingEvents.CORE_CREATE_ITEM_WARNING);
			}

			// A true result alone is not trusted; the record must also be readable afterwards.
			var createdExternalInfo = _userModuleManager.GetUserLocalLoginInfo(loginInfo.UserId, connection: connection, transaction: transaction);
			if (createdExternalInfo is null)
			{
				throw new Core.SDK.ApiErrors.ApiException(
					$"failed to create login information for user {user.DisplayName} by {loginInfo.CreatorId}",
					LoggingEvents.CORE_CREATE_ITEM_WARNING);
			}

			return createdExternalInfo;
		}

		[HttpGet("login/{id}", Name = "GetLoginInfo")]
		public ActionResult<UserLocalLoginInfo> GetLoginInfo(
			int id)
		{
			CheckUserAccess(id, "user does not have sufficient rights to read the login information", true);

			var loginInfo = _userModuleManager.GetUserLocalLoginInfo(id);
			return Ok(loginInfo);
		}

		[HttpPatch("login/{id}", Name = "UpdateLoginInfo")]
		public ActionResult<UserLocalLoginInfo> UpdateLoginInfo(
			int id,
			[FromBody, Required] JsonPatchDocument<UserLocalLoginInfo> patch)
		{
			if (patch is null)
			{
				throw new ArgumentNullException(nameof(patch));
			}

			CheckUserAccess(id, "user does not have sufficient rights to edit the login information", true);

			// UserId, CreatorId and SecurityStamp cannot be changed by a patch in any operation.
			if (patch.Operations
				.Where(o => IsProtectedLoginInfoPath(o.path))
				.Any())
			{
				ModelState.AddModelError(nameof(patch), $"{nameof(patch)} contains operations that are not supported");

				return BadRequest(ModelState);
			}

			using (var connection = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					UserLocalLoginInfo localLoginInfo = _userModuleManager.GetUserLocalLoginInfo(id, connection, transaction);

					if (localLoginInfo is null)
					{
						throw new Core.SDK.ApiErrors.ApiException($"local login info not found for user {id}", LoggingEvents.CORE_GET_ITEM_WARNING);
					}

					patch.ApplyTo(localLoginInfo, ModelState);

					if (!ModelState.IsValid)
					{
						return BadRequest(ModelState);
					}

					DateTime? lockoutEnd = localLoginInfo.LockoutEnd;
					// DateTime.MinValue is read as "no lockout end": it is sent as null and the
					// hasValue flag given to ChangeUserLocalLoginInfo is false.
					if (localLoginInfo.LockoutEnd == DateTime.MinValue)
					{
						lockoutEnd = null;
					}

					bool changed = _userModuleManager.ChangeUserLocalLoginInfo(id,
						localLoginInfo.EmailConfirmed,
						localLoginInfo.LockoutEnabled,
						lockoutEnd.HasValue,
						lockoutEnd,
						localLoginInfo.PasswordHash,
						localLoginInfo.SecurityStamp,
						localLoginInfo.TwoFactorEnabled,
						localLoginInfo.TwoFactorRecoveryCodes,
						localLoginInfo.TwoFactorKey,
						localLoginInfo.AccessFailedCount,
						localLoginInfo.LoginToken,
						connection,
						transaction);

					if (!changed)
					{
						throw new Core.SDK.ApiErrors.ApiException($"failed to update local login info for user {id}", LoggingEvents.CORE_UPDATE_ITEM_WARNING);
					}

					var updatedLocalLoginInfo = _userModuleManager.GetUserLocalLoginInfo(id, connection, transaction);

					transaction.Commit();

					return Ok(updatedLocalLoginInfo);
				}
			}
		}

		[HttpDelete("login/{id}", Name = "DeleteLoginInfo")]
		public ActionResult<bool> DeleteLoginInfo(int id)
		{
			CheckUserAccess(id, "user does not have sufficient rights to delete the login information");

			return Ok(_userModuleManager.DeleteUserLocalLoginInfo(id));
		}

		private static bool IsOperation(string value)
		{
			return IsSamePath(value, "replace");
		}

		/// <summary>
		/// Trims the first value and compares case-insensitively; null gives false. E.g. "
		/// /displayname " matches "/DisplayName".
		/// </summary>
		private static bool IsSamePath(string valueLhs, string valueRhs)
		{
			return valueLhs?.Trim().Equals(valueRhs, StringComparison.InvariantCultureIgnoreCase) == true;
		}

		/// <summary>
		/// Only a whole top-level property path matches, so "/Groups/0" matches none of the names
		/// in the lists below.
		/// </summary>
		private static bool IsPropertyPath(string path, string propertyName)
		{
			return IsSamePath(path, $"/{propertyName}");
		}

		private static bool IsProtectedUserPath(string path)
		{
			return IsPropertyPath(path, nameof(PrincipalInfo.Id))
				|| IsPropertyPath(path, nameof(PrincipalInfo.TenantId))
				|| IsPropertyPath(path, "Guid")
				|| IsPropertyPath(path, nameof(UserDetails.ExternalInfo));
		}

		private static bool IsAllowedUserPath(string path)
		{
			return IsPropertyPath(path, "Groups")
				|| IsPropertyPath(path, "Roles")
				|| IsPropertyPath(path, "Properties")
				|| IsPropertyPath(path, "Emails")
				|| IsPropertyPath(path, nameof(PrincipalInfo.DisplayName))
				|| IsPropertyPath(path, "Description")
				|| IsPropertyPath(path, "Phones")
				|| IsPropertyPath(path, "Attributes");
		}

		private static bool IsProtectedLoginInfoPath(string path)
		{
			return IsPropertyPath(path, nameof(UserLocalLoginInfo.UserId))
				|| IsPropertyPath(path, nameof(UserLocalLoginInfo.CreatorId))
				|| IsPropertyPath(path, nameof(UserLocalLoginInfo.SecurityStamp));
		}

		[HttpPost("find", Name = "FindPrincipals")]
		public ActionResult<PrincipalSearchResult> FindPrincipals(
			int? tenantId,
			[FromBody, Required] PrincipalSearchOptions searchOptions)
		{
			// Without a tenantId the caller's own tenant is searched; an explicit non-zero
			// tenantId is accepted only from root, while 0 is passed on for any caller.
			if (!tenantId.HasValue)
			{
				tenantId = _norneniaWCF.CurrentNorneniaUser.TenantId;
			}
			else if (tenantId.Value != 0 && !_norneniaWCF.IsRoot())
			{
				// we want to prevent following potential security issue:
				// we do not want to expose user's data to the user of different tenant
				throw new Core.SDK.ApiErrors.ApiException($"tenandId - {tenantId} is not valid!");
			}

			var result = _norneniaWCF.GetUsersGroups(tenantId.Value, searchOptions);

			// With no users in the result the header carries DateTime.MinValue; otherwise the
			// latest LastAdUpdate among them.
			DateTime lastUpdateDateTime = DateTime.MinValue;
			if (result.Users?.Any() == true)
			{
				lastUpdateDateTime = result.Users.Max(u => u.LastAdUpdate);
			}

			// Put the max LastAdUpdate date into the response header
			Response.Headers.Add("x-commit-datetime", lastUpdateDateTime.ToString("o", CultureInfo.InvariantCulture));

			return Ok(result);
		}

		/// <summary>
		/// Gets client settings for a NORNENIA user.
		/// </summary>
		/// <param name="id">NORNENIA user identifier that is identicak to NorneniaUser.Id</param>
		/// <returns>Client settings.</returns>
		[Produces("application/json")]
		[ProducesResponseType(typeof(ClientSettings), 200)]
		[ProducesResponseType(typeof(Core.SDK.ApiErrors.ApiError), 500)]
		[HttpGet("settings", Name = "GetUserClientSettings")]
		[ProducesResponseType(typeof(Core.SDK.ApiErrors.ApiError), 401)]
		public ActionResult<ClientSettings> GetUserClientSettings(
			[Required] int id)
		{
			// The id comes from the query string, since the route "settings" carries no id
			// segment.
			NorneniaUser user = workplace.server.usermodule.Manager.GetNorneniaUserById(id);

			// Get the UNify client settings object
			ClientSettings settings = _unifyService.GetClientSettings(user);

			// Return the result.
			return Ok(settings);
		}

		#endregion
	}
}
