// Stands in for the .NET Framework assembly System.DirectoryServices.AccountManagement that Mono lacks.
using System.Collections.Generic;

namespace System.DirectoryServices.AccountManagement
{
    public class GroupPrincipal : Principal
    {
        internal GroupPrincipal()
        {
        }

        public static new GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var r = FindOne(context, identityType, identityValue, GroupFilter);
            if (r == null)
                return null;
            var p = new GroupPrincipal();
            p.Load(context, r);
            return p;
        }

        /// <summary>Direct members: users and groups.</summary>
        public PrincipalSearchResult<Principal> GetMembers()
        {
            return GetMembers(false);
        }

        /// <summary>
        /// Recursive: the users of this group and of every nested group, each once; nested groups
        /// themselves are not returned (as in the framework).
        /// </summary>
        public PrincipalSearchResult<Principal> GetMembers(bool recursive)
        {
            return new PrincipalSearchResult<Principal>(Members(recursive, new HashSet<string>(StringComparer.OrdinalIgnoreCase)));
        }

        private IEnumerable<Principal> Members(bool recursive, HashSet<string> seen)
        {
            seen.Add(DistinguishedName);
            var dns = new List<string>(Values("member"));
            dns.AddRange(Values("uniqueMember"));
            foreach (string dn in dns)
            {
                if (recursive && seen.Contains(dn))
                    continue;
                // Members outside the context's container (or not users/groups) are not returned.
                var r = Context.Read(dn, "(|" + UserFilter + GroupFilter + ")");
                if (r == null)
                    continue;
                var member = Create(Context, r);
                if (!recursive)
                {
                    yield return member;
                    continue;
                }
                seen.Add(dn);
                var group = member as GroupPrincipal;
                if (group == null)
                {
                    yield return member;
                    continue;
                }
                foreach (var nested in group.Members(true, seen))
                    yield return nested;
            }
        }
    }
}
