/*
 * Reads, creates and updates rows in the user table and finds avatar images on disk. FindPrincipal
 * builds one SELECT whose WHERE clause comes from the first key supplied, in this order:
 * single-backslash name, guid, LDAP path, bare name, then user id. It returns either a full or a
 * brief principal. CreateUser and UpdateUser write a UserDetails into the table with a lower-cased
 * name and the current time as AD update time. They add audit entries and commit through a context
 * that can share the caller's connection and transaction.
 */
using AppResources;
using Nornenia.API;
using Ixvavik.Auditing;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using wpcommon;
using DBAccess = workplace.server.usermodule.DataAccess;
using Action = Ixvavik.Auditing.Action;
using System.Text;
using System.DirectoryServices;

namespace workplace.server.usermodule
{
	public partial class Manager
	{
		/// <summary>
		/// isFull picks the wide column list, including custom properties and the tenant fqdn join.
		/// hideHidden is passed to ReadUserDetails and also decides whether a miss throws or
		/// returns null.
		/// </summary>
		private static IPrincipalInfo FindPrincipal(bool isFull, bool hideHidden, int userId = 0, string userName = null, Guid? guid = null, string ldapPath = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null, int? tenantId = null)
		{
			IPrincipalInfo userDetails = null;

			// Set only for a name with a backslash but no double backslash. For example,
			// "dom\jdoe" sets it and "dom\\jdoe" does not. It then makes the name the search key
			// even when guid, ldapPath or userId are also given.
			var msdatFallbackFound = false;
			if (userName != null)
				if (userName.Contains(@"\"))
					if (!userName.Contains(@"\\"))
						msdatFallbackFound = true;

			// When a connection and transaction are passed in, the context works on them;
			// otherwise it provides its own.
			using (var context = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
			using (var command = context.Connection.CreateCommand(context.Transaction))
			{
				var sqlBuilder = new StringBuilder();

				if (isFull)
				{
					var customColumns = string.Empty;
					// Each custom property adds its columnName to the select list. The leading
					// comma keeps the SQL valid when there are none.
					if (customUserProps != null && customUserProps.Count > 0)
					{
						customColumns = "," + string.Join(",", customUserProps.Select(p => p.columnName));
					}
					sqlBuilder.Append(@"
						SELECT NorneniaUser.user_id, NorneniaUser.user_name, NorneniaUser.full_name, NorneniaUser.first_name, NorneniaUser.last_name, NorneniaUser.downlevel_logon_name, NorneniaUser.user_email, 
						NorneniaUser.description, NorneniaUser.ldapPath, NorneniaUser.isComputerUser, NorneniaUser.deleted, NorneniaUser.director, NorneniaUser.guid, NorneniaUser.tenant_id, NorneniaUser.rowguid" + customColumns + @", NorneniaTenants.fqdn
						FROM " + ConfigurationFileManager.NorneniaDbSchema + ".NorneniaUser INNER JOIN [" + ConfigurationFileManager.NorneniaDbSchema + "].[NorneniaTenants] ON NorneniaUser.tenant_id = NorneniaTenants.tenant_id");
				}
				else
				{
					sqlBuilder.Append(@"
						SELECT user_id, user_name, downlevel_logon_name, deleted FROM " + ConfigurationFileManager.NorneniaDbSchema + ".NorneniaUser");
				}

				// Only one branch applies. Each opens a parenthesis that the shared append after
				// the chain closes.
				if (msdatFallbackFound)
				{
					sqlBuilder.Append(" WHERE (lower(user_name) = " + command.AddParameterIn("user_name", DbType.String, userName.ToLower(), 255));
				}
				else if (guid.HasValue)
				{
					sqlBuilder.Append(" WHERE (guid = " + command.AddParameterIn("guid1", DbType.AnsiString, guid.ToString(), 128));
				}
				else if (ldapPath != null)
				{
					sqlBuilder.Append(" WHERE (lower(ldapPath) = " + command.AddParameterIn("ldapPath", DbType.AnsiString, ldapPath.ToLower(), 350));
				}
				else if (userId == 0 && userName != null)
				{
					// A name with a double backslash gets here because the earlier flag stayed
					// false. It is compared lower-cased, without any domain added.
					var searchForNetBiosFallback = userName.Contains(@"\");

					if (searchForNetBiosFallback)
					{
						sqlBuilder.Append(" WHERE (lower(user_name) = " + command.AddParameterInValue("user_name", userName.ToLower()));
					}
					else if (tenantId == null)
					{
						// With no tenant, a bare name gets the configured fallback NT domain:
						// "jdoe" with fallback "CORP" is searched as "corp\jdoe". Without a
						// fallback the method throws before any query runs.
						if (string.IsNullOrWhiteSpace(ConfigurationFileManager.FallbackNTDomain))
						{
							throw new UserNotFoundException("No NetBios name for fallback was set but a non existing user (" + userName + ") is queried.");
						}

						var userNameFallback = (ConfigurationFileManager.FallbackNTDomain + @"\" + userName).ToLower();
						sqlBuilder.Append(" WHERE (lower(user_name) = " + command.AddParameterInValue("user_name", userNameFallback));
					}
					else
					{
						// The name is matched within the given tenant.
						sqlBuilder.Append(" WHERE (lower(user_name) = " + command.AddParameterInValue("user_name", userName.ToLower()));
						// The column is qualified with the table name because the full query joins
						// the tenants table, which also has tenant_id.
						sqlBuilder.Append(" AND NorneniaUser.tenant_id = " + command.AddParameterInValue("tenant_id", tenantId.GetValueOrDefault()));
					}
				}
				else
				{
					// Reached for a nonzero userId with no other key. It is also reached when
					// userId is 0 and userName is null, which then matches user_id = 0.
					sqlBuilder.Append(" WHERE (user_id = " + command.AddParameterIn("user_id", DbType.Int32, userId));
				}

				sqlBuilder.Append(")");

				command.CommandText = sqlBuilder.ToString();

				using (var reader = command.ExecuteReader())
				{
					var count = 0;

					// A second row throws at once, so a result is returned only for exactly one
					// match. The message shows userName whichever key was searched.
					while (reader.Read())
					{
						count++;
						if (count > 1)
						{
							throw new UserNotFoundException("More than one user with name \"" + userName + "\" found.");
						}
						if (isFull)
						{
							userDetails = ReadUserDetails(reader, hideHidden);
						}
						else
						{
							userDetails = ReadPrincipalInfo(reader, PrincipalType.User);
						}
					}
				}
			}

			// A miss throws only when hideHidden is true; otherwise null is returned. The branches
			// follow the same order as the WHERE choice, so the message names the key that was
			// actually searched.
			if (userDetails == null && hideHidden)
			{
				string searchOption;
				if (msdatFallbackFound)
				{
					userName = userName;
					searchOption = ConfigurationFileManagerOptions.CaptionMsdatName;
				}
				else if (guid.HasValue)
				{
					userName = guid.ToString();
					searchOption = ConfigurationFileManagerOptions.CaptionGuidName;
				}
				else if (ldapPath != null)
				{
					userName = ldapPath;
					searchOption = ConfigurationFileManagerOptions.CaptionLdapPathName;
				}
				else if (userId == 0)
				{
					userName = userName;
					searchOption = ConfigurationFileManagerOptions.CaptionDeprecatedMsdatName;
				}
				else
				{
					userName = userId.ToString();
					searchOption = ConfigurationFileManagerOptions.CaptionInternalKeyName;
				}

				throw new UserNotFoundException("User with " + searchOption + " \"" + userName.ToString() + "\" not found.");
			}
			return userDetails;
		}

		/// <summary>
		/// A null Name throws ArgumentNullException while the insert is being built, before
		/// anything runs. The down-level logon name is derived from the same name. user_id is
		/// generated by the database and read back through the auto-key parameter.
		/// </summary>
		public int CreateUser(UserDetails userDetails, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
		{
			using (var context = ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
			using (var cmd = context.Connection.CreateInsert(context.Transaction, DBAccess.TabNorneniaUserreference.TableName))
			{
				cmd
					.AddValue(DBAccess.TabNorneniaUserreference.USER_NAME, userDetails.Name?.ToLower() ?? throw new ArgumentNullException(nameof(userDetails.Name)))
					.AddValue(DBAccess.TabNorneniaUserreference.FULL_NAME, userDetails.FullName)
					.AddValue(DBAccess.TabNorneniaUserreference.FIRST_NAME, userDetails.FirstName)
					.AddValue(DBAccess.TabNorneniaUserreference.LAST_NAME, userDetails.LastName)
					.AddValue(DBAccess.TabNorneniaUserreference.DOWNLEVEL_LOGON_NAME, PrincipalInfo.GetDownLevelLoginNameFromFqdn(userDetails.Name))
					.AddValue(DBAccess.TabNorneniaUserreference.USER_EMAIL, userDetails.Email)
					.AddValue(DBAccess.TabNorneniaUserreference.DESCRIPTION, userDetails.Description)
					.AddValue(DBAccess.TabNorneniaUserreference.TENANT_ID, userDetails.TenantId)
					.AddValue(DBAccess.TabNorneniaUserreference.DELETED, userDetails.Deleted)
					.AddValue(DBAccess.TabNorneniaUserreference.LDAPPATH, userDetails.LdapPath)
					.AddValue(DBAccess.TabNorneniaUserreference.GUID, userDetails.Guid?.ToString())
					.AddValue(DBAccess.TabNorneniaUserreference.LAST_ADUPDATE, DateTime.Now)
					.SetAutoKeyParameter(DBAccess.TabNorneniaUserreference.USER_ID.Name, DBAccess.TabNorneniaUserreference.USER_ID.DataType, DBAccess.TabNorneniaUserreference.USER_ID.Len1);

				var num = cmd.Execute();
				// -1 is passed as the default for converting the generated key. That same value is
				// used for both ids in the audit entry and is returned.
				var value = cmd.AutoKeyValue.ConvertValue(-1);

				// The audit entry uses the newly generated key.
				DBAuditModule.Write(value, AuditSource.UserSource, Action.UserWriteback, value, ResourceStrings.audit_user_write);

				// The audit entry is written before the commit, inside the same context.
				context.Commit();

				return value;
			}
		}

		public bool UpdateUser(UserDetails userDetails, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
		{
			using (var context = ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
			using (var command = context.Connection.CreateUpdate(context.Transaction, DBAccess.TabNorneniaUserreference.TableName))
			{
				// The current row is read first for two reasons: hidden system users cannot be
				// updated, and the old deletion state is needed for the audit comparison after the
				// update.
				var userById = GetUserDetailsById(userDetails.Id);
				if (userById.Hidden)
				{
					throw new InvalidOperationException("Cannot update " + userById.DisplayName + " because it is a system user.");
				}
				command
					.AddConditionEqual(DBAccess.TabNorneniaUserreference.USER_ID.Name, userDetails.Id)
					.AddSet(DBAccess.TabNorneniaUserreference.USER_NAME, userDetails.Name?.ToLower() ?? throw new ArgumentNullException(nameof(userDetails.Name)))
					.AddSet(DBAccess.TabNorneniaUserreference.FULL_NAME, userDetails.FullName)
					.AddSet(DBAccess.TabNorneniaUserreference.FIRST_NAME, userDetails.FirstName)
					.AddSet(DBAccess.TabNorneniaUserreference.LAST_NAME, userDetails.LastName)
					.AddSet(DBAccess.TabNorneniaUserreference.DOWNLEVEL_LOGON_NAME, PrincipalInfo.GetDownLevelLoginNameFromFqdn(userDetails.Name))
					.AddSet(DBAccess.TabNorneniaUserreference.USER_EMAIL, userDetails.Email)
					.AddSet(DBAccess.TabNorneniaUserreference.DESCRIPTION, userDetails.Description)
					.AddSet(DBAccess.TabNorneniaUserreference.TENANT_ID, userDetails.TenantId)
					.AddSet(DBAccess.TabNorneniaUserreference.DELETED, userDetails.Deleted)
					.AddSet(DBAccess.TabNorneniaUserreference.LDAPPATH, userDetails.LdapPath)
					.AddSet(DBAccess.TabNorneniaUserreference.GUID, userDetails.Guid?.ToString())
					.AddSet(DBAccess.TabNorneniaUserreference.LAST_ADUPDATE, DateTime.Now);

				var result = command.Execute();

				if (result > 0)
				{
					// A change in deletion state is audited separately. Deleted logs UserDelete
					// and any other state logs UserCreate. The text carries the state's integer
					// value, for example "...=1;".
					if (userById.Deleted != userDetails.Deleted)
					{
						var logText = ResourceStrings.audit_user_delete + "=" + (int)userDetails.Deleted + ";";
						if (userDetails.Deleted == UserDeletionState.Deleted)
							DBAuditModule.Write(userDetails.Id, AuditSource.UserSource, Action.UserDelete, userDetails.Id, logText);
						else
							DBAuditModule.Write(userDetails.Id, AuditSource.UserSource, Action.UserCreate, userDetails.Id, logText);
					}

					DBAuditModule.Write(userDetails.Id, AuditSource.UserSource, Action.UserWriteback, userDetails.Id, ResourceStrings.audit_user_write);
				}

				context.Commit();

				// True when at least one row matched the id. Audit entries are written only in
				// that case, but the commit always runs.
				return result > 0;
			}
		}

		public void DeleteUsers(List<int> userIds, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
		{
			// All work is passed to SetUserDeletedState with the given ids and the false flag.
			SetUserDeletedState(userIds, false, connection, transaction);
		}

		public byte[] GetUserAvatar(int userId)
		{
			// The base folder is the directory of the configured config file, or of the
			// AppDomain's config file when none is configured.
			string applicationDir = Path.GetDirectoryName(ConfigurationFileManagerOptions.ConfigFile ?? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
			// Id 0 maps to the default image. Id 42 gives "<dir>\UserAvatars\Avatar_42.bmp".
			string avatarFileName = String.Format(@"{0}\UserAvatars\Avatar_{1}.bmp", applicationDir, userId == 0 ? "Default" : userId.ToString());
			if (File.Exists(avatarFileName))
				return File.ReadAllBytes(avatarFileName);

			// Falls back to the default image when the user's own file is missing. Returns null
			// when neither file exists.
			avatarFileName = String.Format(@"{0}\UserAvatars\Avatar_{1}.bmp", applicationDir, "Default");
			if (File.Exists(avatarFileName))
				return File.ReadAllBytes(avatarFileName);

			return null;
		}
	}
}
