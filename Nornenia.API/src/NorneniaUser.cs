using System;
using System.Security.Principal;
using System.Reflection;
using System.Runtime.Serialization;

namespace Nornenia.API
{
    /// <summary>
    /// Object representing a general user identity.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class NorneniaUser : MarshalByRefObject, IPrincipal, IIdentity, INornenia4User
    {
        /// <summary>
        /// No group names are given, so GroupNames stays null until SetGroups runs.
        /// </summary>
        public NorneniaUser(int id, string name, string fullName, string emailAddress, int? poolId, string downLevelLogonName)
            : this(id, name, fullName, (string[])null, emailAddress, poolId, downLevelLogonName)
        {
        }
        public NorneniaUser(int id, string name, string fullName, string[] groupNames, string emailAddress, int? poolId, string downLevelLogonName)
        {
            // A new user is never authenticated and never root until set later.
            IsAuthenticated = false;
            Name = name;
            FullName = fullName;
            EmailAddress = emailAddress;
            GroupNames = groupNames;
            Id = new NorneniaUserId(id);
            PoolId = poolId;
            IsRootUser = false;
            DownLevelLogonName = downLevelLogonName;
        }
        /// <summary>
        /// Logger for this type.
        /// </summary>
        static log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// id of the current database user
        /// </summary>
        [Obsolete("Use property: Id")]
        public int UserID
        {
            get
            {
                return this.Id.Value;
            }
        }

        /// <summary>
        /// Name of the current user
        /// </summary>
        [Obsolete("Use property: Name")]
        public string LoginName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Email of the current user
        /// </summary>
        [Obsolete("Use property: EmailAddress")]
        public string Email
        {
            get { return this.EmailAddress; }
        }

        /// <summary>
        /// Splits the fullName into the domain and username part (currently delimiters accepted: "\" and "@"
        /// In other cases the domain will be the same as the name!
        /// </summary>
        /// <param name="fullName">fullName to split into name and domain</param>
        /// <param name="name">the name found in the fullname</param>
        /// <param name="domain">the found domain - otherwise identical to name</param>
        /// <returns>true, if one of the accepted domain delimiters matches</returns>
        public static bool SplitName(string fullName, out string name, out string domain)
        {
            string[] name_domain = fullName.Split(new char[] { '\\' });
            if (name_domain.Length == 2)
            {
                domain = name_domain[0];
                name = name_domain[1];
                return true;
            }
            // With '@' the order is reversed: "user@dom" gives name user and domain dom.
            name_domain = fullName.Split(new char[] { '@' });
            if (name_domain.Length == 2)
            {
                domain = name_domain[1];
                name = name_domain[0];
                return true;
            }
            // Zero or more than one delimiter of a kind falls through; both outputs become the
            // whole input. A null fullName throws.
            name = fullName;
            domain = name;
            return false;
        }

        /// <summary>
        /// Only this call sets IsAuthenticated to true.
        /// </summary>
        public void SetAuthentication(string authenticationType)
        {
            IsAuthenticated = true;
            AuthenticationType = authenticationType;
        }
        public void SetGroups(string[] groupNames)
        {
            GroupNames = groupNames;
        }

        /// <summary>
        /// Name of the current user
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Complete name of the current user (should be all the titles, and first-, middle- and last-name
        /// </summary>
        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public string Language { get; set; }

        /// <summary>
        /// id of the current database user
        /// </summary>
        [DataMember]
        public NorneniaUserId Id { get; set; }

        /// <summary>
        /// id of the current tenant
        /// </summary>
        [DataMember]
        public int TenantId 
        { 
            get
            {
                // During a web request a TenantID stored in the session overrides the stored
                // field, and the setter does not change the session.
                if (System.Web.HttpContext.Current != null
                    && System.Web.HttpContext.Current.Session != null
                    && System.Web.HttpContext.Current.Session["TenantID"] != null)
                    return Convert.ToInt32(System.Web.HttpContext.Current.Session["TenantID"]);

                return tenantId;
            }
            set
            {
                tenantId = value;
            }
        }
        private int tenantId;

        [IgnoreDataMember]
        public string AuthenticationType { get; private set; }

        [IgnoreDataMember]
        public bool IsAuthenticated { get; private set; }

        [IgnoreDataMember]
        public IIdentity Identity { get { return this; } }

        /// <summary>
        /// Always false; this principal grants no role.
        /// </summary>
        public bool IsInRole(string role)
        {
            return false;
        }

        [DataMember]
        public string DownLevelLogonName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string UserGuid { get; set; }

        /// <summary>
        /// Never assigned in the shown code, so WindowsPrincipal returns null.
        /// </summary>
        private System.Security.Principal.WindowsPrincipal windowsPrincipal;
        [IgnoreDataMember]
        public System.Security.Principal.WindowsPrincipal WindowsPrincipal
        {
            get
            {
                return windowsPrincipal;
            }
        }

        /// <summary>
        /// Email of the current user
        /// </summary>
        [DataMember]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Detailed group names of external (LDAP / Active-Directory) user connection.
        /// </summary>
        [DataMember]
        public string[] GroupNames { get; set; }

        /// <summary>
        /// Returns true, if the NORNENIA user is the super admin (root).
        /// </summary>
        [DataMember]
        public bool IsRootUser { get; set; }

        /// <summary>
        /// On an external (LDAP / Active-Directory) connection - here is a given assignment to a treepool.
        /// </summary>
        [DataMember]
        public int? PoolId { get; set; }


        /// <summary>
        /// gets the root nornenia user
        /// </summary>
        public static NorneniaUser GetRootUser()
        {
            // Root user has id 1 and an empty email; IsRootUser is set after the
            // constructor.
            return new NorneniaUser(1, "root", "", "", null, null) { IsRootUser = true };
        }

        public override string ToString()
        {
            // Id must be set, or this throws.
            return string.Format("id={0}, name={1}, poolId={2}", Id.Value, Name, PoolId);
        }
    }
}
