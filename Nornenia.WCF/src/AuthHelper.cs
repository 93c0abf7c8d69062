/*
 * Works out which NorneniaUser a WCF call runs as, and decides whether the caller may act as
 * another user. GetCurrentNorneniaUser starts from the thread principal, then lets a bearer JWT
 * from an Authorization header replace it. The token is checked against signing keys from the
 * identity server's discovery document, and the resulting user id is cached per token string. When
 * no user has been found by then, an authenticated Windows identity is used, optionally switched
 * through a RequestedUser SOAP header. Every switch to a different user passes through
 * CheckPermissionToImpersonate, which throws when the caller is not covered by the
 * ImpersonationUsers configuration.
 */
using IdentityModel;
using IdentityModel.Client;
using inPoint.Common;
using log4net;
using Microsoft.IdentityModel.Tokens;
using Nornenia.API;
using Nornenia.Common;
using Nornenia.Unify.Common;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using System.Threading;
using workplace;
using workplace.server.usermodule;
using wpcommon;

namespace Nornenia.WCF
{
    /// <summary>
    /// Holds no per-instance state; shared data lives in static fields and in ServerCache.
    /// </summary>
    public class AuthHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Dependency registered once, at type initialisation, under the key "discoverydocument",
        /// and passed along when the discovery document is cached in
        /// GetImpersonationUserIdFromToken.
        /// </summary>
        private static ServerCacheDependency serviceDependency = ServerCache.AddDependency("discoverydocument", null);

        /// <summary>
        /// Used only on the Windows-identity path: the argument is the Windows account name, and
        /// the result is the RequestedUser header value or null. When the header exists the caller
        /// is checked first and a refusal throws, so a returned name has always passed
        /// CheckPermissionToImpersonate.
        /// </summary>
        private string GetImpersonationUserFromRequestedExtraInformation(string userToBeImpersonated)
        {
            if (OperationContext.Current == null || OperationContext.Current.IncomingMessageHeaders == null) return null;

            // Looks only for a header named RequestedUser in the empty namespace; FindHeader gives
            // -1 when it is absent.
            int index = OperationContext.Current.IncomingMessageHeaders.FindHeader("RequestedUser", String.Empty);

            if (index >= 0)
            {
                string temp = null;
                // Example: "CORP\Alice" yields temp "corp\alice" and the short name "alice".
                // Without a backslash temp stays null, which sends CheckPermissionToImpersonate
                // into its non-domain branch, where a plain name lacking "@" is refused unless the
                // fallback-domain rule applies.
                userToBeImpersonated = userToBeImpersonated.ToLowerInvariant();
                if (userToBeImpersonated.Contains("\\"))
                {
                    temp = userToBeImpersonated;
                    userToBeImpersonated = userToBeImpersonated.Substring(userToBeImpersonated.IndexOf('\\') + 1);
                }

                string requestedUserFromHeader = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>(index);
                CheckPermissionToImpersonate(temp, userToBeImpersonated, requestedUserFromHeader);

                return requestedUserFromHeader;
            }

            return null;
        }


        /// <summary>
        /// Returns the Nornenia user id carried by a bearer token, or -1 when there is no operation
        /// context or Authorization header, or when the token cannot be validated. The HTTP request
        /// header is tried before the SOAP message header.
        /// </summary>
        private int GetImpersonationUserIdFromRequestedExtraInformation()
        {
            if (OperationContext.Current == null || OperationContext.Current.IncomingMessageHeaders == null) return -1;

            if (OperationContext.Current?.IncomingMessageProperties != null)
            {
                if (OperationContext.Current.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name))
                {
                    if (WebOperationContext.Current?.IncomingRequest?.Headers != null)
                    {
                        string temp = WebOperationContext.Current.IncomingRequest.Headers["Authorization"];
                        if (temp != null)
                        {
                            logger.Debug(() => "Authorization Header found in IncomingRequest.Header");

                            // The scheme word is cut off at the first space, so "Bearer eyJ..."
                            // leaves "eyJ...". A value with no space is passed whole. Unlike the
                            // SOAP path below, no IdentityAuthority check comes before this call.
                            int schemeEnd = temp.IndexOf(' ');
                            return GetImpersonationUserIdFromToken(schemeEnd >= 0 ? temp.Substring(schemeEnd + 1).Trim() : temp);
                        }
                    }
                }
            }

            // Reached when the call is not HTTP or carries no HTTP Authorization header; the SOAP
            // header value is passed on as is, with no scheme stripping.
            int index = OperationContext.Current.IncomingMessageHeaders.FindHeader("Authorization", String.Empty);

            if (index >= 0)
            {
                logger.Debug(() => "Authorization Header found in IncomingMessageHeaders");

                if (String.IsNullOrEmpty(ConfigurationFileManager.IdentityAuthority))
                {
                    logger.Warn(() => "Can not verify bearer's JWT token, because Key 'IdentityAuthority' was not found in config file");
                    return -1;
                }

                string authHeader = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>(index);

                return GetImpersonationUserIdFromToken(authHeader);
            }

            return -1;
        }

        /// <summary>
        /// Validates a raw JWT and returns its subject as an int user id, or -1 on any failure.
        /// Results are cached per exact token string in the "AuthToken" region, so a repeat call
        /// with the same token skips validation until that entry expires.
        /// </summary>
        private int GetImpersonationUserIdFromToken(string tokenFromHeader)
        {
            logger.Debug(() => $"Find impersonation username");

            if (ServerCache.Exists(tokenFromHeader, "AuthToken"))
                {
                    var tmp = ServerCache.Get<int>(tokenFromHeader, "AuthToken");
                    logger.Debug(() => $"Found impersonation username in cache: {tmp}");
                    return tmp;
                }

                // https://auth0.com/blog/critical-vulnerabilities-in-json-web-token-libraries/
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                // Setting the TLS 1.2 flag with |= keeps any protocols already enabled;
                // ServicePointManager.SecurityProtocol is a process-wide setting.
                var tokenHandler = new JwtSecurityTokenHandler();
                // Pre-validate token
                if (tokenHandler.CanReadToken(tokenFromHeader))
                {
                    // Only reached when CanReadToken accepted the string as JWT-shaped; anything
                    // else falls through to -1 without contacting the identity server.
                    var discoveryResponse =
                        ServerCache.Get<DiscoveryResponse>("discoverydocument", "AuthToken");
                    if (discoveryResponse == null)
                    {
                        discoveryResponse = AsyncHelpers.RunSync(() =>
                                                                 {
                                                                     var client =
                                                                         new DiscoveryClient(
                                                                                             ConfigurationFileManager
                                                                                                 .IdentityAuthority);
                                                                     return client.GetAsync();
                                                                 }
                        );
                        // A failed discovery is logged and not cached, so the next call tries the
                        // identity server again.
                        if (discoveryResponse.IsError)
                        {
                            logger.Exception(discoveryResponse.Exception,
                                             "Unable to connect to identity server at " +
                                             ConfigurationFileManager.IdentityAuthority +
                                             ". Please confirm that the service is running and connectivity using POSTMAN or a browser.");

                            return -1;
                        }

                        // Only a successful document is cached, with sliding expiry 60 and the
                        // static dependency; the "AuthToken" region is shared with the per-token
                        // user ids.
                        ServerCache.SetSlidingDependencies("discoverydocument", discoveryResponse, 60, "AuthToken",
                                                           serviceDependency);
                    }

                    // Each published key becomes an RSA public key built from its
                    // base64url-encoded exponent (e) and modulus (n), tagged with its kid so the
                    // validator can match the key id in the token header.
                    List<SecurityKey> keysData = new List<SecurityKey>();
                    foreach (var key in discoveryResponse.KeySet.Keys)
                    {
                        var e = Base64Url.Decode(key.E);
                        var n = Base64Url.Decode(key.N);

                        var rsaKey = new RsaSecurityKey
                            (new RSAParameters
                                 {
                                     Exponent = e,
                                     Modulus = n
                                 })
                              { KeyId = key.Kid };

                        keysData.Add(rsaKey);
                    }

                    // The issuer must equal the discovery document's issuer and the signature must
                    // match one of the keys. The custom audience check accepts a token if any
                    // audience is "workplace" or "wpinitialconfigurator". Lifetime checks keep the
                    // library defaults.
                    TokenValidationParameters validationParameters =
                        new TokenValidationParameters
                        {
                            ValidIssuer = discoveryResponse.Issuer,
                            IssuerSigningKeys = keysData,
                            AudienceValidator = (audiences, token, parameters) =>
                                                {
                                                    if (audiences.Contains("workplace")) return true;
                                                    return audiences.Contains("wpinitialconfigurator");
                                                },
                            NameClaimType = "username",
                            RoleClaimType = "roles"
                        };
                    try
                    {
                        var tokenHandler2 = new JwtSecurityTokenHandler();
                        // Remove the long mapping from identity server claims name to standard claims stuff like http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name etc.
                        tokenHandler2.InboundClaimTypeMap.Clear();

                        // ValidateToken throws on a bad signature, wrong issuer or audience, or
                        // expiry; the catch below logs it and the method returns -1.
                        tokenHandler2.ValidateToken(tokenFromHeader, validationParameters,
                                                    out var validatedToken);

                        // Any token type other than JwtSecurityToken, or a token without a
                        // subject, falls through to -1.
                        if (validatedToken is JwtSecurityToken token)
                        {
                            if (token.Subject != default
                            ) // Subject is username, wich can also be the user's id. Because we use numeric ids everwhere we expect token.Subject to contain the NORNENIA-userid
                            {
                                var minutesTokenIsStillValid = token.ValidTo.Subtract(DateTime.UtcNow).TotalMinutes;
                                // A subject of "42" gives user id 42. A non-numeric subject makes
                                // Convert.ToInt32 throw FormatException, which lands in the same
                                // catch and yields -1.
                                var userId = Convert.ToInt32(token.Subject);

                                // Example: with 10.5 minutes left the id is cached for 9.5
                                // minutes, so the entry goes before the token expires. With 1.5
                                // minutes left caching is skipped and the id is still returned.
                                if (minutesTokenIsStillValid > 2) // must not add 0 minutes to cache
                                {
                                    ServerCache.SetAbsolute(tokenFromHeader, userId,
                                                            minutesTokenIsStillValid - 1 /*buffer */, "AuthToken");
                                }

                                return userId;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Exception(ex, "Error while validating JWT Token from Bearer");
                    }
                }
            

            return -1;
        }

        /// <summary>
        /// Returns normally when the caller may impersonate and throws otherwise. The target user
        /// only appears in the log and in the exception text and plays no part in the decision.
        /// </summary>
        private void CheckPermissionToImpersonate(string dotnetStyleADUser, string userConnectedViaWCF, string userToBeImpersonated)
        {
            logger.Debug(() => $"dotnetStyleADUser: {dotnetStyleADUser}, userConnectedViaWCF: {userConnectedViaWCF}, userToBeImpersonated: {userToBeImpersonated}");

            // ImpersonationUsers entries are split by form: entries with a backslash are matched
            // as Windows accounts, the rest as Nornenia user names.
            string[] allowedDotnetUserToAllowedToImpersonateSomebody =
                    ConfigurationFileManager.ImpersonationUsers.Where(user => user.Contains("\\"))
                                            .ToArray();

            string[] ConfiguredNorneniaUsersWhoCanImpersonateSomebody =
                    ConfigurationFileManager.ImpersonationUsers.Where(user => !user.Contains("\\"))
                                            .ToArray();

            // Domain-account branch, tried in order: the LocalSystem account name, then a listed
            // Windows account, then the listed Nornenia name of the user found for that account.
            if (!string.IsNullOrEmpty(dotnetStyleADUser) && dotnetStyleADUser.Contains("\\"))
            {
                // The LocalSystem SID is translated to its local account name, so the comparison
                // is made against that name, not against the SID string.
                var systemSid = GetWellknownSidString(WellKnownSidType.LocalSystemSid);
                if (systemSid != null && systemSid.Equals(dotnetStyleADUser, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                if (allowedDotnetUserToAllowedToImpersonateSomebody.Contains(dotnetStyleADUser,
                                                                             StringComparer.
                                                                             InvariantCultureIgnoreCase))
                    return;

                else
                {
                    // Looked up by the full DOMAIN\name string; the Nornenia user's Name, not the
                    // Windows account, is then compared with the plain-name entries.
                    var norneniaUserWhoIsAllowedToImpersonate =
                            Manager.GetUserByNameWithCache(dotnetStyleADUser);

                    if (ConfiguredNorneniaUsersWhoCanImpersonateSomebody.Contains(norneniaUserWhoIsAllowedToImpersonate.Name, StringComparer.InvariantCultureIgnoreCase))
                        return;

                    throw new Exception($"You are trying to impersonate. Your username '{dotnetStyleADUser}''" +
                                        $" is not in config file config/impersonation_user. Impersonation user is '{userToBeImpersonated}'. Call canceled!").ToSoapException();
                }
            }
            else // inoffical login e.g. user@mail.de  allowed only  Associated NorneniaUser is in permission list !!
            {
                // An empty name or one without "@" is accepted only if FallbackNTDomain is set and
                // the name prefixed with it is a listed Windows account. With fallback "CORP", for
                // example, "alice" is checked as "CORP\alice".
                if (String.IsNullOrEmpty(userConnectedViaWCF) || !userConnectedViaWCF.Contains("@"))
                {
                    if (!String.IsNullOrWhiteSpace(ConfigurationFileManager.FallbackNTDomain))
                    {
                        string fallbackDomainUser = $"{ConfigurationFileManager.FallbackNTDomain}\\{userConnectedViaWCF}";
                        if (allowedDotnetUserToAllowedToImpersonateSomebody.Contains(fallbackDomainUser, StringComparer.InvariantCultureIgnoreCase))
                        {
                            logger.Warn($"Verified Dokuserver hotfix {userConnectedViaWCF} is allow to impersonated although it is not a dotnet identity using domain {ConfigurationFileManager.FallbackNTDomain}. Since ImpersonationUser was set in config file this is somehow allowed.");
                            return;
                        }
                    }

                    throw new Exception($"You are trying to impersonate. Your username '{userConnectedViaWCF}' is neither a domain user nor an allowed impersonation user. Call canceled!").ToSoapException();
                }

                // A mismatch between the given account and the caller's name is only logged and
                // does not deny the call. In this branch dotnetStyleADUser has no backslash, so
                // GetUserNameWithoutDomain finds no match and returns it unchanged.
                if (!String.IsNullOrEmpty(dotnetStyleADUser))
                {
                    if (GetUserNameWithoutDomain(dotnetStyleADUser) !=
                        Nornenia.API.PrincipalInfo.GetFqdnWithoutDomain(userConnectedViaWCF))
                    {
                        logger.Error(
                                     $"Provided username for impersonation {dotnetStyleADUser} is not valid regarding the connected WCF user {userConnectedViaWCF} " +
                                     $"A better support for UserPrincipalNames is planned. We do not check the wcf token for name and identity check and trust the given impersonation information.");
                    }
                }

                // Final test for "@" names: the caller's name itself must be one of the plain-name
                // entries.
                if (ConfiguredNorneniaUsersWhoCanImpersonateSomebody.Contains(userConnectedViaWCF, StringComparer.InvariantCultureIgnoreCase))
                {
                    return;
                }

                throw new Exception($"You are trying to impersonate. Your username '{userConnectedViaWCF}''" +
                                    $" is not in config file config/impersonation_user. Impersonation user is '{userToBeImpersonated}'. Call canceled!").ToSoapException();
            }
        }

        /// <summary>
        /// Returns the local account name for a well-known SID type and caches a found name for 5
        /// in the default region. A null result is not cached, so a failed lookup is repeated on
        /// each call.
        /// </summary>
        private string GetWellknownSidString(WellKnownSidType wellKnownSidType)
        {
            // The key joins the enum type's full name and the member, e.g.
            // "System.Security.Principal.WellKnownSidType.LocalSystemSid".
            string cacheKey = string.Format("{0}.{1}", wellKnownSidType.GetType().FullName, wellKnownSidType);
            if (ServerCache.Exists(cacheKey, null))
            {
                return ServerCache.Get<string>(cacheKey, null);
            }
            else
            {
                var retVal = GetWellknownSidStrings(wellKnownSidType).FirstOrDefault();
                if (retVal == null)
                    return null;

                ServerCache.SetAbsolute(cacheKey, retVal, 5, null);
                return retVal;
            }
        }

        /// <summary>
        /// Lazily yields one entry per requested type whose SID can be built: the translated
        /// account name, or null when translation failed or gave an empty name. Types whose SID
        /// cannot be built are skipped with a logged error, so the output can be shorter than the
        /// input.
        /// </summary>
        private IEnumerable<string> GetWellknownSidStrings(params WellKnownSidType[] sidPrefix)
        {
            foreach (var wellKnownSid in sidPrefix)
            {
                SecurityIdentifier si;
                try
                {
                    // A null domain SID is passed, so SID types that need a domain SID throw here
                    // and are skipped.
                    si = new SecurityIdentifier(wellKnownSid, null);
                }
                catch
                {
                    logger.Error($"wellKnownSid was unknown on system currently e.g. no domain? Full system networking knowledge maybe missing? type: {wellKnownSid}");
                    continue;
                }

                var result = GetUserMappingForSID(si, wellKnownSid);
                yield return string.IsNullOrEmpty(result) ? null : result;
            }
        }

        /// <summary>
        /// Returns null for a null identifier or when Windows cannot map the SID to an NT account;
        /// the optional type only enriches the log message.
        /// </summary>
        private string GetUserMappingForSID(SecurityIdentifier secIdentifier, WellKnownSidType? wellknownType)
        {
            if (secIdentifier == null)
                return null;

            try
            {
                return secIdentifier.Translate(typeof(NTAccount)).Value;
            }
            catch
            {
                // Gets thrown also of no identity was found for a perfectly legal and valid well known sid.
                // Example Account Operators S-1-5-32-548 untranslatable, but soullessly thrown.
                // Hence we log errors with as much data as possible.
                if (wellknownType != null)
                {
                    logger.Error(
                                 $"WellKnownSidType {secIdentifier} ({wellknownType}) could not be translated to any NT user on this computer or domain. This is perfectly fine and not an exceptional error!");
                }
                else
                {
                    logger.Error(
                                 $"WellKnownSidType {secIdentifier} could not be translated to any NT user on this computer or domain. This is perfectly fine and not an exceptional error!");
                }

                return null;
            }
        }

        /// <summary>
        /// Built on first use; Lazy's default mode makes that initialisation thread-safe, and the
        /// one Regex instance is shared by all callers.
        /// </summary>
        private static readonly Lazy<Regex> userNamePattern = new Lazy<Regex>(() => new Regex(@"(?<domain>[^\\]+)\\(?<name>.*)"));

        /// <summary>
        /// Input without a backslash, such as "alice", has no match and comes back unchanged; a
        /// null argument makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        public static string GetUserNameWithoutDomain(string downLevelLogonName)
        {
            return userNamePattern.Value.Replace(downLevelLogonName, "");
        }

        /// <summary>
        /// Liefert NorneniaUser anhaend requesteduser und optionalImpersonationUser
        /// </summary>
        /// <param name="requestUserName"></param>
        /// <param name="optionalImpersonationUser"></param>
        /// <returns></returns>
        public Nornenia.API.NorneniaUser GetNorneniaUser(string requestUserName, string optionalImpersonationUser)
        {
            // No Impersonation
            if (string.IsNullOrEmpty(optionalImpersonationUser) || string.Equals(requestUserName, optionalImpersonationUser, StringComparison.InvariantCultureIgnoreCase))
            {
                // The same name as the requester, ignoring case, counts as no impersonation and
                // skips the permission check.
                return Manager.GetUserByNameWithCache(requestUserName);
            }
            // Impersonification requested explicitly via the properties passed
            else
            {
                // The requester's name is passed both as the account and as the caller name. A
                // DOMAIN\name goes through the domain-account rules, and any other name goes
                // through the "@" and fallback-domain rules. A refusal throws before the target
                // user is loaded.
                CheckPermissionToImpersonate(requestUserName, requestUserName, optionalImpersonationUser);
                var userFromRequestUser = Manager.GetUserByNameWithCache(optionalImpersonationUser);
                logger.Debug(() => $"Impersonation user: {userFromRequestUser.Name}");
                return userFromRequestUser;
            }
        }

        /// <summary>
        /// Ermittlung des aktuellen pamusers
        /// </summary>
        /// <param name="optionalImpersonationUser"></param>
        /// <returns></returns>
        public Nornenia.API.NorneniaUser GetCurrentNorneniaUser(string optionalImpersonationUser = null)
        {

            logger.Debug(() => $"Getting NorneniaUser from login {Thread.CurrentPrincipal?.Identity?.Name}");
            // The starting user comes from the thread principal only if that principal is itself a
            // NorneniaUser; any other principal type gives null here.
            Nornenia.API.NorneniaUser currentPamuser = Thread.CurrentPrincipal as Nornenia.API.NorneniaUser;
            logger.Debug(() => currentPamuser != null ? $"Current thread user: {currentPamuser.Name}" : "No current thread user");

            // implicit impersonation - not recommended but might be needed depending on the IIS-authentification using impersonation schemas
            var impersonationUserId = GetImpersonationUserIdFromRequestedExtraInformation();

            // A valid bearer token overrides the thread principal, since the user loaded by its id
            // replaces currentPamuser.
            if (impersonationUserId != -1)
            {
                logger.Debug(() => $"Impersonation user ID found: {impersonationUserId}");
                currentPamuser = Manager.GetUserByIdWithCache(impersonationUserId);
            }

            if (currentPamuser != null)
            {
                if (!string.IsNullOrEmpty(optionalImpersonationUser))
                {
                    // Explicit impersonation is checked against the current user's down-level
                    // logon name and Name, and only when the requested name differs, ignoring
                    // case.
                    if (!optionalImpersonationUser.Equals(currentPamuser.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        CheckPermissionToImpersonate(currentPamuser.DownLevelLogonName, currentPamuser.Name, optionalImpersonationUser);
                        currentPamuser = Manager.GetUserByNameWithCache(optionalImpersonationUser);
                        logger.Debug(() => $"Impersonation user: {currentPamuser.Name}");
                    }
                }
            }
            else
            {
                // deprecated - HTTP-headerField: Requested User
                if (ServiceSecurityContext.Current?.WindowsIdentity?.IsAuthenticated == true)
                {
                    // Reached only when neither the thread principal nor a token gave a user. A
                    // RequestedUser header, if present, must pass the permission check; without
                    // it, the Windows account name itself is looked up.
                    var impersonationUserFromRequestedUserHeaderField = GetImpersonationUserFromRequestedExtraInformation(ServiceSecurityContext.Current.WindowsIdentity.Name);
                    if (string.IsNullOrEmpty(impersonationUserFromRequestedUserHeaderField))
                    {
                        impersonationUserFromRequestedUserHeaderField = ServiceSecurityContext.Current.WindowsIdentity.Name;
                    }

                    if (!string.IsNullOrEmpty(impersonationUserFromRequestedUserHeaderField))
                    {
                        currentPamuser = Manager.GetUserByNameWithCache(impersonationUserFromRequestedUserHeaderField);
                        logger.Debug(() => $"Impersonation user set: {currentPamuser.Name}");
                    }
                }
            }

            if (currentPamuser != null)
            {
                // The AnyOne user is never returned; the caller gets null, the same as for an
                // unknown user.
                if (currentPamuser.Id != NorneniaUserId.AnyOne)
                    return currentPamuser;
            }

            return null;
        }
    }
}
