/*
 * Looks up users and groups in Active Directory across a list of domains, and lists the GUIDs of
 * deleted objects. The domain list comes from the caller or is discovered from the current domain
 * and its trusts. Lookups go through one cached PrincipalContext per domain string. The Do…
 * helpers run a query against those contexts in list order, and any directory error is logged and
 * rethrown as an ArgumentException. Static helpers convert between DNS names, DC-style containers
 * and logon names; Dispose releases the cached contexts.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Security.Principal;
using System.Text;
using log4net;
using Nornenia;

namespace workplace.server.usermodule.ADSynchronisation
{
    public class AdAccess : IDisposable
    {
        private readonly string _systemUser;
        private readonly string _systemUserPass;
        private string[] _domainList;
        /// <summary>
        /// Caches one PrincipalContext per domain string, using exact ordinal keys, so "CORP" and
        /// "corp" would get two separate contexts. The contexts are created by GetPrincipalContext
        /// and disposed by Dispose.
        /// </summary>
        private readonly IDictionary<string, PrincipalContext> _pcDict = new Dictionary<string, PrincipalContext>();
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// With a null or empty list, the domains are discovered from the directory. With no
        /// credentials, _systemUser and _systemUserPass stay null, and PrincipalContext then binds
        /// with the credentials of the running process.
        /// </summary>
        public AdAccess(string[] domainList)
        {
            _domainList = domainList;
            InitDomainList();
        }

        public AdAccess(string[] domainList, string user, string pass)
        {
            _systemUser = user;
            _systemUserPass = pass;
            _domainList = domainList;
            InitDomainList();
        }

        /// <summary>
        /// Never returns normally: it logs the failure and throws an ArgumentException that wraps
        /// e. The list of possible domains comes from a fresh directory query through
        /// GetDomainList, not from _domainList.
        /// </summary>
        private void ExceptionThrower(Exception e, string adress)
        {
            var domainList = GetDomainList();
            var domainString = string.Join("|", domainList);
            var exceptionMessage = "No PrincipalContext found on domain " + adress + ".\r\nPossible domains are (" +
                                   domainString + ")";
            Logger.Error(exceptionMessage, e);
            throw new ArgumentException(exceptionMessage, e);
        }

        /// <summary>
        /// Returns the first non-null result, trying domains in list order, or null if every domain
        /// yields null. A directory error on any domain throws through ExceptionThrower, so the
        /// remaining domains are not tried.
        /// </summary>
        public T DoForAnyDomain<T>(Func<PrincipalContext, T> someThing) where T : class
        {
            foreach (string domain in _domainList)
            {
                try
                {
                    var pc = GetPrincipalContext(domain);
                    var result = someThing(pc);
                    if (result != null)
                        return result;
                }
                catch (DirectoryServicesCOMException e)
                {
                    ExceptionThrower(e, domain);
                }
                catch (PrincipalOperationException e)
                {
                    ExceptionThrower(e, domain);
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the action on every domain in order. The first directory error throws, so the
        /// domains after it are skipped.
        /// </summary>
        public void DoForAllDomain(Action<PrincipalContext> someThing)
        {
            foreach (string domain in _domainList)
            {
                try
                {
                    var pc = GetPrincipalContext(domain);
                    someThing(pc);
                }
                catch (DirectoryServicesCOMException e)
                {
                    ExceptionThrower(e, domain);
                }
                catch (PrincipalOperationException e)
                {
                    ExceptionThrower(e, domain);
                }
            }
        }

        /// <summary>
        /// Runs someThing on each listed domain whose name begins with domainName, ignoring case.
        /// For example, "corp" matches "corp.example.com". The first non-null result is returned.
        /// </summary>
        private T DoForSpecificDomain<T>(string domainName, Func<PrincipalContext, T> someThing,
            Func<PrincipalContext, T> fallBackOperation = null) where T : class
        {
            bool domainFound = false;
            foreach (string domain in _domainList)
            {
                if (domain.StartsWith(domainName, StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        var pc = GetPrincipalContext(domain);
                        T result = someThing(pc);
                        if (result != null)
                            return result;
                        else
                            domainFound = true;
                    }
                    catch (DirectoryServicesCOMException e)
                    {
                        ExceptionThrower(e, domain);
                    }
                    catch (PrincipalOperationException e)
                    {
                        ExceptionThrower(e, domain);
                    }
                }
            }

            // The fallback searches all domains, but only when no listed domain matched the
            // prefix. If a domain matched and returned null, the result is null without any
            // fallback.
            if (!domainFound && fallBackOperation != null)
                return DoForAnyDomain(fallBackOperation);

            return null;
        }

        /// <summary>
        /// Reuses a cached context when one exists. Otherwise it creates a domain context rooted at
        /// the DC-style container built from the name and stores it for later calls.
        /// </summary>
        internal PrincipalContext GetPrincipalContext(string domainName = null)
        {
            Logger.InfoFormat(@"GetPrincipalContext() called with domain: {0}", domainName);
            if (_pcDict.TryGetValue(domainName, out PrincipalContext context))
            {
                return context;
            }

            string ldapContainer = GetLdapContainer(domainName);
            // The password itself is never written to the log, only a mask or "no pass".
            Logger.InfoFormat(@"Creating new principal instance (domain: {0}, ldap: {1}, systemuser: {2}, systempass: {3}",
                (string.IsNullOrEmpty(domainName) ? "no domain" : domainName),
                (string.IsNullOrEmpty(ldapContainer) ? "no ldap" : ldapContainer),
                (string.IsNullOrEmpty(_systemUser) ? "no user" : _systemUser),
                (string.IsNullOrEmpty(_systemUserPass) ? "no pass" : "*******")
            );

            context = new PrincipalContext(ContextType.Domain, domainName, ldapContainer, _systemUser, _systemUserPass);
            _pcDict[domainName] = context;
            return context;
        }

        private void InitDomainList()
        {
            // Discovery only runs when the caller passed nothing, so an explicit list is used
            // exactly as given.
            if (_domainList == null || _domainList.Length == 0)
            {
                _domainList = GetDomainList().ToArray();
            }
        }

        /// <summary>
        /// Returns the current domain's name in lower case first, then the name of every
        /// trustedDomain object found below the default search root, each added once.
        /// </summary>
        private List<string> GetDomainList()
        {
            var dce = Domain.GetCurrentDomain().GetDirectoryEntry();

            DirectorySearcher search = new DirectorySearcher();
            search.Filter = "(&(objectClass=trustedDomain))";
            // A nonzero PageSize turns on paged results, so the search can return more trust
            // objects than one server page holds.
            search.PageSize = 1000;
            search.SearchScope = SearchScope.Subtree;

            SearchResultCollection results = search.FindAll();
            //Lets add our own domain
            List<string> domainList = new List<string>();
            domainList.Add(Domain.GetCurrentDomain().Name.ToLower());
            foreach (SearchResult sr in results)
            {
                string cn = sr.GetDirectoryEntry().Name;
                // The entry name arrives as "CN=corp.example.com", and stripping the prefix gives
                // the domain's DNS name.
                cn = cn.Replace("CN=", "").ToLower();
                if (!domainList.Contains(cn))
                    domainList.Add(cn);
            }

            return domainList;
        }

        /// <summary>
        /// Appends the GUID of every tombstoned object anywhere below the container to guidList,
        /// skipping GUIDs already present, so several domains can share one list.
        /// </summary>
        private void FindDeletedUsers(string ldapContainer, string domain, ref List<Guid> guidList)
        {
            using (new NorneniaStopWatch(Logger, "FindDeletedUsers: {0}", ldapContainer))
            {
                // The list may arrive null; ref lets the new list reach the caller.
                if (guidList == null)
                {
                    guidList = new List<Guid>();
                }

                using (DirectoryEntry root = new DirectoryEntry("GC://" + ldapContainer, _systemUser, _systemUserPass))
                {
                    root.AuthenticationType = AuthenticationTypes.Secure | AuthenticationTypes.FastBind;
                    try
                    {
                        using (DirectorySearcher ds =
                            new DirectorySearcher(root, "(isDeleted=TRUE)"))
                        {
                            ds.CacheResults = false;
                            ds.SearchScope = SearchScope.Subtree;
                            // Tombstone must be on, or the server omits deleted objects even when
                            // the filter asks for isDeleted=TRUE.
                            ds.Tombstone = true;

                            //For all deleted users
                            var deletedUsers = ds.FindAll();
                            // deletedUsers can be null
                            if (deletedUsers != null)
                                foreach (SearchResult deletedUser in deletedUsers)
                                {
                                    // objectGUID is stored as a 16-byte array, which the Guid
                                    // constructor takes directly. The distinguishedName on the
                                    // next line is read only for the debug log.
                                    var guid = new Guid((byte[])deletedUser.Properties["objectGUID"][0]);
                                    var dn = deletedUser.Properties["distinguishedName"][0].ToString();
                                    if (!guidList.Contains(guid))
                                    {
                                        Logger.DebugFormat("Found guid: {0}, dn: {1}", guid, dn);
                                        guidList.Add(guid);
                                    }
                                }
                        }
                    }
                    catch (DirectoryServicesCOMException e)
                    {
                        ExceptionThrower(e, domain);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a DNS name into a DC-style container. For example, "corp.example.com" gives
        /// "DC=corp,DC=example,DC=com", and an empty string gives "DC=". A null name throws on
        /// Split.
        /// </summary>
        public static string GetLdapContainer(string domainName)
        {
            bool first = true;
            var sb = new StringBuilder();
            var parts = domainName.Split('.');
            foreach (var part in parts)
            {
                if (first)
                {
                    sb.Append("DC=");
                    first = false;
                }
                else
                {
                    sb.Append(",DC=");
                }

                sb.Append(part);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Keeps only the DC components, in order. For example,
        /// "CN=Ann,OU=Staff,DC=corp,DC=example,DC=com" gives "corp.example.com".
        /// </summary>
        private static string GetDnsDomain(string distinguishedName)
        {
            var splitted = distinguishedName.Split(',')
                .Where(a => a.Contains("DC="))
                .Select(a => a.Replace("DC=", ""));

            return string.Join(@".", splitted);
        }

        public static string GetUpn(Principal principal)
        {
            return principal.UserPrincipalName == null
                   ? (principal.SamAccountName + "@" +
                      GetDnsDomain(principal.DistinguishedName)).ToLower()
                   : principal.UserPrincipalName.ToLower();
        }

        /// <summary>
        /// Each domain is searched in turn, and GUIDs already collected from an earlier domain are
        /// not added twice.
        /// </summary>
        public List<Guid> FindDeletedUsersGuid()
        {
            List<Guid> guidList = new List<Guid>();

            if (_domainList != null)
            {
                foreach (var domain in _domainList)
                {
                    using (new NorneniaStopWatch(Logger, "FindDeletedUsersGuid: {0}", domain))
                    {
                        var ldapContainer = GetLdapContainer(domain);
                        FindDeletedUsers(ldapContainer, domain, ref guidList);
                    }
                }
            }

            return guidList;
        }

        /// <summary>
        /// Only COM directory errors become false; any other exception propagates to the caller.
        /// </summary>
        public static bool LdapContainerExists(string ldapContainer)
        {
            try
            {
                return DirectoryEntry.Exists("LDAP://" + ldapContainer);
            }
            catch (DirectoryServicesCOMException)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds a user by name
        /// </summary>
        /// <param name="fullUserName">windows user name (DOMAIN\alias) or UPN user name (alias@domain.fqdn) or alias (searches all domains)</param>
        /// <returns>user principal</returns>
        public UserPrincipal FindUserByName(string fullUserName)
        {
            string name;
            string domain;

            // Given "CORP\ann", the sAM name "ann" is looked up in domains starting with "CORP".
            // If none start with it, the whole input is tried as a UPN in all domains.
            if (SplitName(fullUserName, out name, out domain))
            {
                return DoForSpecificDomain(domain,
                    pc => UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, name),
                    pc => UserPrincipal.FindByIdentity(pc, IdentityType.UserPrincipalName, fullUserName));
            }

            // Here name equals the full input, so an unqualified alias is searched by sAM name in
            // every domain.
            return DoForAnyDomain(pc => UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, name));
        }

        public UserPrincipal FindUserByDistinguishedName(string distinguishedName)
        {
            return DoForAnyDomain(pc =>
                UserPrincipal.FindByIdentity(pc, IdentityType.DistinguishedName, distinguishedName));
        }

        public UserPrincipal FindUserByGUID(Guid userGuid)
        {
            // The "b" format gives the braced form {xxxxxxxx-xxxx-…}, which FindByIdentity accepts
            // for IdentityType.Guid.
            return DoForAnyDomain(pc =>
                UserPrincipal.FindByIdentity(pc, IdentityType.Guid, userGuid.ToString("b")));
        }

        public bool SplitName(string fullName, out string name, out string domain)
        {
            var splitted = fullName.Split('\\');
            if (splitted.Length == 2)
            {
                domain = splitted[0];
                name = splitted[1];

                return true;
            }

            splitted = fullName.Split('@');
            if (splitted.Length == 2)
            {
                domain = splitted[1];
                name = splitted[0];

                return true;
            }

            // When neither form matches, both outputs hold the whole input and the method returns
            // false.
            name = fullName;
            domain = name;

            return false;
        }

        /// <summary>
        /// Finds a group by name
        /// </summary>
        /// <param name="fullGroupName">windows group name (DOMAIN\groupname) or UPN group name (groupname@domain.fqdn) or group name (searches all domains)</param>
        /// <returns>group principal</returns>
        public GroupPrincipal FindGroupByName(string fullGroupName)
        {
            string name;
            string domain;

            // Follows the same lookup rules as FindUserByName, but for groups.
            if (SplitName(fullGroupName, out name, out domain))
            {
                return DoForSpecificDomain(domain,
                    pc => GroupPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, name),
                    pc => GroupPrincipal.FindByIdentity(pc, IdentityType.UserPrincipalName, fullGroupName));
            }

            return DoForAnyDomain(pc => GroupPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, name));
        }

        public GroupPrincipal FindGroupByGUID(Guid groupGuid)
        {
            return DoForAnyDomain(pc =>
                GroupPrincipal.FindByIdentity(pc, IdentityType.Guid, groupGuid.ToString("b")));
        }

        public GroupPrincipal FindGroupByDistinguishedName(string distinguishedName)
        {
            return DoForAnyDomain(pc =>
                GroupPrincipal.FindByIdentity(pc, IdentityType.DistinguishedName, distinguishedName));
        }

        private static T GetPropFirstValue<T>(PropertyValueCollection propValues)
        {
            Object res = null;

            foreach (Object prop in propValues)
            {
                res = prop;
            }

            return (T)res;
        }

        private static string DomainNameFromParent(DirectoryEntry currentDomain)
        {
            if (currentDomain == null || currentDomain.Parent == null)
            {
                return null;
            }

            using (var parent = currentDomain.Parent)
            {
                if (GetPropFirstValue<string>(parent.Properties["objectClass"]) == "domainDNS")
                {
                    return GetPropFirstValue<string>(parent.Properties["dc"]);
                }

                return DomainNameFromParent(parent);
            }
        }

        /// <summary>
        /// Prefers translating the SID to an NT account, e.g. "corp\ann". If translation fails, the
        /// domain comes from the entry's ncName attribute or else the first label of the UPN
        /// suffix. It is joined with the sAM name, or else the UPN's local part, and the result is
        /// always lower case.
        /// </summary>
        public static string GetDownLevelLoginName(Principal principal)
        {
            string downLevelLogonName = string.Empty;
            string domain = null;

            try
            {
                // Translation can fail, for example when the SID cannot be resolved from this
                // machine. Only that case falls through to the directory-based approach below.
                var logonName = principal.Sid.Translate(typeof(NTAccount)).ToString();
                return logonName.ToLower();
            }
            catch (Exception e)
            {
                Logger.Error("Principal.Sid.Translate failed for sid " + principal.Sid.Value +
                             " falling back to ldap and user principal name approach", e);
            }

            var principalLdapEntry = (DirectoryEntry)principal.GetUnderlyingObject();

            // RefreshCache loads ncName explicitly, so the property read below sees it if the
            // entry has it.
            principalLdapEntry.RefreshCache(new string[] { "ncName" });
            var ncName = principalLdapEntry.Properties["ncName"]?.Value?.ToString().Split('\\');

            if (ncName != null && ncName.Length == 2)
            {
                domain = ncName[0];
            }
            else
            {
                if (domain == null)
                {
                    var userPrincipalNameArr = ExceptUpnFromPrincipal(principal);
                    domain = userPrincipalNameArr[1].Split('.')[0];
                }
            }

            // use the sam account name, or else the name part of the user principal name
            if (!string.IsNullOrWhiteSpace(principal.SamAccountName))
            {
                downLevelLogonName = $@"{domain}\{principal.SamAccountName}";
            }
            else
            {
                var userPrincipalNameArr = ExceptUpnFromPrincipal(principal);
                var upn = userPrincipalNameArr[0];
                downLevelLogonName = $@"{domain}\{upn}";
            }

            return downLevelLogonName.ToLower();
        }

        /// <summary>
        /// Returns exactly two parts, local and suffix. It throws ArgumentException when the UPN is
        /// null, empty, or has no '@' or more than one.
        /// </summary>
        private static string[] ExceptUpnFromPrincipal(Principal principal)
        {
            var upn = principal.UserPrincipalName;
            if (string.IsNullOrEmpty(upn))
            {
                throw new ArgumentException($@"no domain part found ('user@domain.extension') for ad principal {principal.Name}");
            }

            var splitted = upn.Split('@');
            if (splitted.Length != 2)
            {
                throw new ArgumentException(
                    $@"no domain part found ('user@domain.extension') for ad principal {principal.Name} at upn: {upn}");
            }

            return splitted;
        }

        /// <summary>
        /// Reads a raw attribute from the principal's underlying DirectoryEntry. The default is
        /// returned when there is no entry, the attribute is absent, or its value is null.
        /// </summary>
        public T GetAttribute<T>(Principal principal, string name, T defaultValue)
        {
            var de = principal.GetUnderlyingObject() as DirectoryEntry;
            if (de == null) return defaultValue;
            if (de.Properties.Contains(name))
            {
                var ret = de.Properties[name].Value;
                if (ret == null) return defaultValue;
                // Convert.ChangeType throws if the stored value cannot be converted to T, for
                // example a non-numeric string requested as int.
                return (T)Convert.ChangeType(ret, typeof(T));
            }

            return defaultValue;
        }

        /// <summary>
        /// Clearing the cache after disposal means a second Dispose does nothing. A later lookup
        /// would create fresh contexts.
        /// </summary>
        public void Dispose()
        {
            foreach (var pc in _pcDict.Values)
            {
                pc.Dispose();
            }

            _pcDict.Clear();
        }
    }
}
