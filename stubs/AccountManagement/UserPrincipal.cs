// Stands in for the .NET Framework assembly System.DirectoryServices.AccountManagement that Mono lacks.
namespace System.DirectoryServices.AccountManagement
{
    public abstract class AuthenticablePrincipal : Principal
    {
        /// <summary>From userAccountControl (bit 2 = disabled); null when the entry has none.</summary>
        public bool? Enabled
        {
            get
            {
                string uac = First("userAccountControl");
                int flags;
                if (uac == null || !int.TryParse(uac, out flags))
                    return null;
                return (flags & 2) == 0;
            }
        }
    }

    public class UserPrincipal : AuthenticablePrincipal
    {
        /// <summary>
        /// Unlike the .NET Framework class, whose public constructors take a PrincipalContext, this
        /// stub offers no public way to create a user, so a UserPrincipal comes only from
        /// FindByIdentity.
        /// </summary>
        internal UserPrincipal()
        {
        }

        public string EmailAddress { get { return First("mail"); } }

        public string GivenName { get { return First("givenName"); } }

        public string Surname { get { return First("sn"); } }

        public static new UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var r = FindOne(context, identityType, identityValue, UserFilter);
            if (r == null)
                return null;
            var p = new UserPrincipal();
            p.Load(context, r);
            return p;
        }
    }
}
