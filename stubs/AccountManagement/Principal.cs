// Stands in for the .NET Framework assembly System.DirectoryServices.AccountManagement that Mono lacks:
// a principal is one LDAP entry read through its PrincipalContext.
using System.Collections.Generic;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    public abstract class Principal : IDisposable
    {
        internal const string UserFilter = "(|(objectClass=user)(objectClass=inetOrgPerson))";
        internal const string GroupFilter = "(|(objectClass=group)(objectClass=groupOfNames)(objectClass=groupOfUniqueNames))";

        private SearchResult entry;

        public PrincipalContext Context { get; private set; }

        public string DistinguishedName { get; private set; }

        public string Name { get { return First("name") ?? First("cn"); } }

        public string Description { get { return First("description"); } }

        public string DisplayName { get { return First("displayName"); } }

        public string SamAccountName { get { return First("sAMAccountName"); } }

        public string UserPrincipalName { get { return First("userPrincipalName"); } }

        /// <summary>objectGUID (Active Directory) or entryUUID (other LDAP servers).</summary>
        public Guid? Guid
        {
            get
            {
                object value = Value("objectGUID");
                if (value is byte[] bytes && bytes.Length == 16)
                    return new Guid(bytes);
                string uuid = First("entryUUID");
                return uuid == null ? (Guid?)null : new Guid(uuid);
            }
        }

        /// <summary>objectSid, binary (Active Directory) or in its S-1-... string form.</summary>
        public SecurityIdentifier Sid
        {
            get
            {
                object value = Value("objectSid");
                if (value is byte[] bytes)
                    return new SecurityIdentifier(bytes, 0);
                string sid = value as string;
                return sid != null && sid.StartsWith("S-", StringComparison.OrdinalIgnoreCase) ? new SecurityIdentifier(sid) : null;
            }
        }

        internal void Load(PrincipalContext context, SearchResult result)
        {
            Context = context;
            entry = result;
            DistinguishedName = PrincipalContext.DnOf(result);
        }

        internal object Value(string attribute)
        {
            var values = entry.Properties[attribute];
            return values == null || values.Count == 0 ? null : values[0];
        }

        internal string First(string attribute)
        {
            object value = Value(attribute);
            return value == null ? null : value.ToString();
        }

        internal IEnumerable<string> Values(string attribute)
        {
            var values = entry.Properties[attribute];
            if (values != null)
                foreach (object v in values)
                    yield return v.ToString();
        }

        /// <summary>A fresh entry on each call, bound with the context's credentials.</summary>
        public object GetUnderlyingObject()
        {
            return Context.Entry(DistinguishedName);
        }

        /// <summary>The groups in the given context that list this principal as a direct member.</summary>
        public PrincipalSearchResult<Principal> GetGroups(PrincipalContext contextToQuery)
        {
            string dn = PrincipalContext.Escape(DistinguishedName);
            var found = contextToQuery.Search("(&" + GroupFilter + "(|(member=" + dn + ")(uniqueMember=" + dn + ")))");
            var groups = new List<Principal>();
            foreach (var r in found)
                groups.Add(Create(contextToQuery, r));
            return new PrincipalSearchResult<Principal>(groups);
        }

        internal static bool IsGroup(SearchResult result)
        {
            var classes = result.Properties["objectClass"];
            if (classes != null)
                foreach (object c in classes)
                {
                    string s = c.ToString();
                    if (s.Equals("group", StringComparison.OrdinalIgnoreCase) || s.Equals("groupOfNames", StringComparison.OrdinalIgnoreCase)
                        || s.Equals("groupOfUniqueNames", StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            return false;
        }

        internal static Principal Create(PrincipalContext context, SearchResult result)
        {
            Principal p = IsGroup(result) ? (Principal)new GroupPrincipal() : new UserPrincipal();
            p.Load(context, result);
            return p;
        }

        /// <summary>
        /// The one entry of the given kind matching the identity, null if none; several matches are
        /// an error, as in the framework.
        /// </summary>
        internal static SearchResult FindOne(PrincipalContext context, IdentityType identityType, string identityValue, string typeFilter)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (identityValue == null)
                throw new ArgumentNullException("identityValue");
            if (identityType == IdentityType.DistinguishedName)
                return context.Read(identityValue, typeFilter);

            string v = PrincipalContext.Escape(identityValue);
            string filter;
            switch (identityType)
            {
                case IdentityType.SamAccountName:
                    // DOMAIN\name is accepted, as in the framework.
                    int slash = identityValue.IndexOf('\\');
                    filter = "(sAMAccountName=" + PrincipalContext.Escape(slash >= 0 ? identityValue.Substring(slash + 1) : identityValue) + ")";
                    break;
                case IdentityType.UserPrincipalName:
                    filter = "(userPrincipalName=" + v + ")";
                    break;
                case IdentityType.Name:
                    filter = "(|(name=" + v + ")(cn=" + v + "))";
                    break;
                case IdentityType.Sid:
                    // The SID is searched as escaped text. The framework converts it to the binary
                    // form that Active Directory stores, so this stub matches only servers that
                    // keep objectSid as a string.
                    filter = "(objectSid=" + v + ")";
                    break;
                case IdentityType.Guid:
                    // Only entryUUID is searched. The framework matches objectGUID in Active
                    // Directory, so a GUID lookup against Active Directory finds nothing in this
                    // stub.
                    filter = "(entryUUID=" + new System.Guid(identityValue).ToString("D") + ")";
                    break;
                default:
                    throw new ArgumentException("unknown identity type " + identityType);
            }
            var found = context.Search("(&" + typeFilter + filter + ")");
            if (found.Count > 1)
                throw new PrincipalOperationException("multiple principals match " + identityType + " '" + identityValue + "'");
            return found.Count == 0 ? null : found[0];
        }

        public static Principal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var r = FindOne(context, identityType, identityValue, "(|" + UserFilter + GroupFilter + ")");
            return r == null ? null : Create(context, r);
        }

        /// <summary>
        /// The body is empty. The framework's Dispose releases the principal's underlying directory
        /// objects.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
