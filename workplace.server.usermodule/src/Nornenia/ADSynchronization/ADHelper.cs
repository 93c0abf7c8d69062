/*
 * Wraps common Active Directory lookups for the synchronization code: listing the domains and
 * global catalogs of a forest, resolving a domain name, reading typed values from search results,
 * and walking group members with per-member error handling. The two Exists overloads share the
 * path and GUID caches on Job, so an entry bound through one is found by the other, and both bind
 * with the Job credentials. Most methods run inside a timing scope on the shared stopwatch logger.
 * Failures of the forest and domain calls are not caught here and reach the caller.
 */
using inPoint.Common;
using log4net;
using Nornenia.Archive;
using Nornenia.Archive.API;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;

namespace Nornenia.ADSynchronization
{
    /// <summary>
    /// Helper functions for collecting AD information
    /// </summary>
    public static partial class ADHelper
    {
        /// <summary>
        /// Shared logger for the cache warnings and member fetch errors written by this class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ADHelper));
        /// <summary>
        /// Stopwatch log shared by every timing scope below; each using block opens a scope
        /// labelled with the method name.
        /// </summary>
        private static readonly NorneniaStopWatch.SwLog sw = new NorneniaStopWatch.SwLog(typeof(ADHelper));

        /// <summary>
        /// Method for enumerating all domains on a forest
        /// </summary>
        public static List<string> EnumerateDomains(List<string> rootDomains)
        {
            using (new NorneniaStopWatch(sw, "ADHelper.EnumerateDomains"))
            {
                List<string> friendlyNameDomains = new List<string>();

                System.DirectoryServices.ActiveDirectory.DirectoryContext context;
                // Each root domain is resolved to its forest, and all domains of that forest are
                // added, so two roots in the same forest add the same names twice; an unreachable
                // root makes GetDomain throw and ends the whole call.
                foreach (string rootDomain in rootDomains)
                {
                    context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(DirectoryContextType.Domain, rootDomain);
                    System.DirectoryServices.ActiveDirectory.Forest _forest;

                    _forest = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context).Forest;

                    System.DirectoryServices.ActiveDirectory.DomainCollection colDomains = _forest.Domains;

                    foreach (System.DirectoryServices.ActiveDirectory.Domain objDomain in colDomains)
                    {
                        friendlyNameDomains.Add(objDomain.Name);
                    }
                }
                return friendlyNameDomains;
            }
        }

        /// <summary>
        /// Use either DisplayName or Name from Principal
        /// </summary>
        public static string DisplayNameOrName(this Principal principal)
        {
            // Falls back to Name when DisplayName is null or empty; the result can still be null
            // if Name is.
            string name = principal.DisplayName;
            if (string.IsNullOrEmpty(name))
                name = principal.Name;
            return name;
        }

        /// <summary>
        /// An easy way to execute an action for every principal if the group has members.
        /// </summary>
        public static void ExecuteForMembers(this GroupPrincipal group, Action<Principal> action, Action<Exception> fetchError = null)
        {
            // Only reading Current is guarded: an exception from MoveNext or from the action
            // leaves this method, while a member that fails to load is reported and skipped so the
            // rest of the group is still processed.
            var enumerator = group.GetMembers().GetEnumerator();
            while (enumerator.MoveNext())
            {
                Principal principal = null;
                try
                {
                    principal = enumerator.Current;
                }
                catch (Exception ex)
                {
                    if (fetchError == null)
                        log.ErrorFormat("GroupPrincipalFetchError: {0} Exception: {1}", group.DistinguishedName, ex);
                    else
                        fetchError(ex);
                }
                if (principal != null)
                    action(principal);
            }
        }

        /// <summary>
        /// Method to convert between "friendly" domain names and LDAP names
        /// </summary>
        public static string FriendlyDomainToLdapDomain(string friendlyDomainName)
        {
            // The local named sw hides the static field, which is why the field is reached through
            // the class name.
            using (var sw = new NorneniaStopWatch(ADHelper.sw, "ADHelper.FriendlyDomainToLdapDomain [" + friendlyDomainName + "]"))
            {
                System.DirectoryServices.ActiveDirectory.DirectoryContext context;
                context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(DirectoryContextType.Domain, friendlyDomainName);
                System.DirectoryServices.ActiveDirectory.Domain ldapDomain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context);
                // Domain.Name is the DNS name the domain reports, so the result is a domain name
                // string, not a distinguished name.
                return ldapDomain.Name;
            }
        }

        /// <summary>
        /// Method for enumerating all domains on a forest
        /// </summary>
        public static List<string> EnumerateDomains()
        {
            using (new NorneniaStopWatch(sw, "ADHelper.EnumerateDomains"))
            {
                List<string> rtn = new List<string>();

                System.DirectoryServices.ActiveDirectory.Forest forest;

                // Uses the forest of the current security context, unlike the overload that starts
                // from given root domains.
                forest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();
                System.DirectoryServices.ActiveDirectory.DomainCollection domains = forest.Domains;

                foreach (System.DirectoryServices.ActiveDirectory.Domain domain in domains)
                {
                    rtn.Add(domain.Name);
                }
                return rtn;
            }
        }

        /// <summary>
        /// Method for enumerating all global catalogs in a forest
        /// </summary>
        public static List<string> EnumerateGlobalCatalogs()
        {
            using (new NorneniaStopWatch(sw, "ADHelper.EnumerateGlobalCatalogs"))
            {
                List<string> rtn = new List<string>();
                System.DirectoryServices.ActiveDirectory.Forest forest;

                forest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();

                foreach (System.DirectoryServices.ActiveDirectory.GlobalCatalog domain in forest.GlobalCatalogs)
                {
                    rtn.Add(domain.Name);
                }
                return rtn;
            }
        }

        /// <summary>
        /// Method to convert between ADGUID and ObjectGUID
        /// </summary>
        public static string ObjectGuidToNativeGuid(Guid guid)
        {
            using (new NorneniaStopWatch(sw, "ADHelper.ObjectGuidToNativeGuid"))
            {
                // ToByteArray stores the first three GUID fields little-endian, so the hex keeps
                // that byte order: 00112233-4455-6677-8899-aabbccddeeff becomes
                // 33221100554477668899AABBCCDDEEFF, the 32-digit form used in the GUID binding
                // path below.
                byte[] bytes = guid.ToByteArray();

                string nativeGuid = "";
                foreach (Byte bite in bytes)
                {
                    nativeGuid += bite.ToString("X2");
                }
                return nativeGuid;
            }
        }

        /// <summary>
        /// Method for extracting a single value
        /// </summary>
        public static T FindPropertyValue<T>(string name, T defaultValue, ResultPropertyCollection properties)
        {
            // Missing and empty properties both give the default; otherwise only the first value
            // is used, and for value types the unboxing cast needs T to match the stored type
            // exactly or it throws InvalidCastException.
            if (!properties.Contains(name)) return defaultValue;
            ResultPropertyValueCollection propertyValues = properties[name];
            if (propertyValues.Count == 0) return defaultValue;
            return (T)propertyValues[0];
        }

        /// <summary>
        /// Methods for extracting a list of values
        /// </summary>
        public static IList<T> FindPropertyValues<T>(string name, ResultPropertyCollection properties)
        {
            List<T> rtn = new List<T>();
            // An absent property gives an empty list, never null; one value of another type makes
            // the whole call throw.
            if (!properties.Contains(name)) return rtn;
            ResultPropertyValueCollection propertyValues = properties[name];
            foreach (object obj in propertyValues)
            {
                rtn.Add((T)obj);
            }
            return rtn;
        }

        /// <summary>
        /// Use directory entry cache to see if we are already linked to this LDAP path, if not validate that the LDAP path is accesible.
        /// </summary>
        public static bool Exists(string ldapPath)
        {
            using (new NorneniaStopWatch(sw, "ADHelper.Exits [" + ldapPath + "]"))
            {
                // A cached path returns true without contacting the directory again.
                if (Job.adCachePath.ContainsKey(ldapPath))
                    return true;
                log.WarnFormat("DirectoryEntryPathNotCached: {0}", ldapPath);
                DirectoryEntry entry = new DirectoryEntry(ldapPath, Job.Username, Job.Password);

                Guid guid;
                try
                {
                    // Reading Guid forces the entry to bind with the Job credentials; any failure
                    // means the path is reported missing and nothing is cached.
                    guid = entry.Guid;
                }
                catch
                {
                    log.WarnFormat("DirectoryEntryPathNotAccessible: {0}", ldapPath);
                    return false;
                }
                // The entry is cached under both its path and its GUID so a later Exists call by
                // either key hits the cache; the GUID key is added only if absent because another
                // path may already map to the same object.
                Job.adCachePath.Add(ldapPath, entry);
                if (!Job.adCacheGuid.ContainsKey(guid))
                    Job.adCacheGuid.Add(guid, entry);
                return true;
            }
        }

        /// <summary>
        /// Overloaded function to validate by GUID
        /// </summary>
        public static bool Exists(Guid guid)
        {
            using (new NorneniaStopWatch(sw, "ADHelper.Exits [" + guid.ToString() + "]"))
            {
                if (Job.adCacheGuid.ContainsKey(guid))
                    return true;
                log.WarnFormat("DirectoryEntryPathNotCached: {0}", guid);
                // Binds through the GUID form of an LDAP path, which needs the byte-order hex from
                // ObjectGuidToNativeGuid.
                DirectoryEntry entry = new DirectoryEntry("LDAP://<GUID=" + ObjectGuidToNativeGuid(guid) + ">", Job.Username, Job.Password);

                Guid guid2;
                try
                {
                    guid2 = entry.Guid;
                }
                catch
                {
                    log.WarnFormat("DirectoryEntryPathNotAccessible: {0}", guid);
                    return false;
                }
                // The cache key is the GUID the bound entry reports, and the path key is the
                // entry's Path, which here is the GUID form built above.
                Job.adCacheGuid.Add(guid2, entry);
                if (!Job.adCachePath.ContainsKey(entry.Path))
                    Job.adCachePath.Add(entry.Path, entry);
                return true;
            }
        }

        /// <summary>
        /// Methods for extracting root/parent directory entry node
        /// </summary>
        public static string GetRootPath(string path)
        {
            using (new NorneniaStopWatch(sw, "ADHelper.GetRootPath [" + path + "]"))
            {
                int rootIndex = (path.StartsWith("GC://", StringComparison.CurrentCultureIgnoreCase)) ? 5 : 7;
                int nextSlash = path.IndexOf('/', rootIndex);
                int resultLength = (nextSlash == -1) ? rootIndex : nextSlash + 1;
                return path.Substring(0, resultLength);
            }
        }
    }
}
