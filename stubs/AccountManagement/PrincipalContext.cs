// Stands in for the .NET Framework assembly System.DirectoryServices.AccountManagement that Mono lacks:
// a domain context is an LDAP connection (through Mono's System.DirectoryServices) to the server the
// domain name resolves to, rooted at the container (default DC=... built from the domain name).
using System.Collections.Generic;
using System.Text;

namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalContext : IDisposable
    {
        internal static readonly string[] LoadedAttributes =
        {
            "cn", "name", "description", "displayName", "sAMAccountName", "userPrincipalName", "distinguishedName",
            "entryDN", "entryUUID", "objectGUID", "objectSid", "objectClass", "givenName", "sn", "mail",
            "userAccountControl", "member", "uniqueMember"
        };

        private readonly string password;
        private string bindDn;
        private bool bindResolved;

        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
        {
            if (contextType != ContextType.Domain && contextType != ContextType.ApplicationDirectory)
                throw new NotSupportedException("only directory contexts (Domain, ApplicationDirectory) are available on this platform");
            ContextType = contextType;
            // Without a name the current DNS domain is used, as Windows does.
            Name = !string.IsNullOrEmpty(name) ? name : Environment.GetEnvironmentVariable("USERDNSDOMAIN");
            if (string.IsNullOrEmpty(Name))
                throw new PrincipalOperationException("no domain name given and USERDNSDOMAIN is not set");
            Container = !string.IsNullOrEmpty(container) ? container : ContainerOf(Name.Split(':')[0]);
            UserName = userName;
            this.password = password;
        }

        public PrincipalContext(ContextType contextType, string name, string container)
            : this(contextType, name, container, null, null)
        {
        }

        public ContextType ContextType { get; private set; }

        public string Name { get; private set; }

        public string Container { get; private set; }

        public string UserName { get; private set; }

        private static string ContainerOf(string dnsName)
        {
            var sb = new StringBuilder();
            foreach (var part in dnsName.Split('.'))
                sb.Append(sb.Length == 0 ? "DC=" : ",DC=").Append(part);
            return sb.ToString();
        }

        internal static string Escape(string value)
        {
            var sb = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '*' || c == '(' || c == ')' || c == '\\' || c == '\0')
                    sb.Append('\\').Append(((int)c).ToString("x2"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// LDAP simple bind needs a DN; a down-level name (DOMAIN\user), a UPN or a bare account name
        /// is looked up first, as Active Directory accepts those names for binding.
        /// </summary>
        private string BindDn
        {
            get
            {
                if (!bindResolved)
                {
                    bindDn = UserName;
                    if (!string.IsNullOrEmpty(UserName) && UserName.IndexOf('=') < 0)
                    {
                        string account = UserName.Contains("\\") ? UserName.Substring(UserName.IndexOf('\\') + 1) : UserName;
                        var found = Search(Entry(Container, null, null), SearchScope.Subtree,
                            "(|(sAMAccountName=" + Escape(account) + ")(userPrincipalName=" + Escape(UserName) + "))");
                        if (found.Count != 1)
                            throw new PrincipalOperationException("bind account '" + UserName + "' not found in " + Container);
                        bindDn = DnOf(found[0]);
                    }
                    bindResolved = true;
                }
                return bindDn;
            }
        }

        internal DirectoryEntry Entry(string dn)
        {
            return Entry(dn, BindDn, password);
        }

        private DirectoryEntry Entry(string dn, string user, string pass)
        {
            return KeepOpen(new DirectoryEntry("LDAP://" + Name + "/" + dn, user, pass, AuthenticationTypes.None));
        }

        /// <summary>
        /// The entries and searchers this stand-in opens stay referenced, and their connections open, for the life of
        /// the process: Mono's LDAP client ends the process when a connection is closed (Dispose) or finalized while
        /// its reader thread still reads (ObjectDisposedException or NullReferenceException on that thread).
        /// </summary>
        private static readonly List<IDisposable> KeptOpen = new List<IDisposable>();

        private static T KeepOpen<T>(T opened) where T : IDisposable
        {
            lock (KeptOpen)
                KeptOpen.Add(opened);
            return opened;
        }

        internal static string DnOf(SearchResult result)
        {
            var entryDn = result.Properties["entryDN"];
            if (entryDn != null && entryDn.Count > 0)
                return entryDn[0].ToString();
            var dn = result.Properties["distinguishedName"];
            if (dn != null && dn.Count > 0)
                return dn[0].ToString();
            // ADsPath is LDAP://server/dn
            string path = result.Path;
            int slash = path.IndexOf('/', path.IndexOf("//", StringComparison.Ordinal) + 2);
            return path.Substring(slash + 1);
        }

        private static List<SearchResult> Search(DirectoryEntry root, SearchScope scope, string filter)
        {
            var list = new List<SearchResult>();
            try
            {
                foreach (SearchResult r in KeepOpen(new DirectorySearcher(root, filter, LoadedAttributes, scope)).FindAll())
                    list.Add(r);
            }
            catch (DirectoryServicesCOMException)
            {
                throw;
            }
            catch (Exception e)
            {
                // A missing base object is an empty result; anything else (server down, bind refused)
                // is an operation failure.
                if (e.Message != null && e.Message.IndexOf("No Such Object", StringComparison.OrdinalIgnoreCase) >= 0)
                    return list;
                throw new PrincipalOperationException("LDAP search on " + root.Path + " failed: " + e.Message, e);
            }
            return list;
        }

        /// <summary>Subtree search below the container.</summary>
        internal List<SearchResult> Search(string filter)
        {
            return Search(Entry(Container), SearchScope.Subtree, filter);
        }

        /// <summary>The entry with this DN if it matches the filter, else null.</summary>
        internal SearchResult Read(string dn, string filter)
        {
            var found = Search(Entry(dn), SearchScope.Base, filter);
            return found.Count == 0 ? null : found[0];
        }

        public void Dispose()
        {
        }
    }
}
