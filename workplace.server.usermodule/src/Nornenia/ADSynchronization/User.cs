/*
 * Models a directory user account synchronized from Active Directory. It reads the disabled state
 * from the account-control bits. It finds its DirectoryEntry by searching on sAMAccountName when
 * the base lookup returns nothing, and registers each found entry in the Job's path and GUID
 * caches. Accounts set up through Create get negative, decreasing ids from a static counter. The
 * other properties expose base fields under the names the user interface uses.
 */
using System;
using System.DirectoryServices;
using System.Text;

using log4net;

using Nornenia.API;

namespace Nornenia.ADSynchronization
{
    [System.Diagnostics.DebuggerDisplay("User: {Name} ({Guid})")]
    public class User : ADObject, INornenia4User
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(User));
        private static readonly NorneniaStopWatch.SwLog logStopWatch = new NorneniaStopWatch.SwLog(typeof(User));
        /// <summary>
        /// Shared by all instances and only ever decremented by Create, so ids handed out run -1,
        /// -2, -3 and so on across the process.
        /// </summary>
        private static int adIdCounter = 0;

        #region Anonymous Properties

        /// <summary>
        /// Set only by SynchronizeProperties; it keeps its previous value, initially false, when
        /// the account-control attribute is absent.
        /// </summary>
        public bool IsDisabled { [System.Diagnostics.DebuggerStepThrough] get; [System.Diagnostics.DebuggerStepThrough] private set; }

        #endregion

        #region Properties extended

        /// <summary>
        /// Read-only alias of DisplayName.
        /// </summary>
        public string FullName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return DisplayName; }
        }

        /// <summary>
        /// Reads and writes the same Name that GetDirectoryEntry matches against sAMAccountName
        /// when it falls back to a search.
        /// </summary>
        public string LoginName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return Name; }
            [System.Diagnostics.DebuggerStepThrough]
            set { Name = value; }
        }

        public string DownLevelLogonName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return downLevelLogonName; }
        }

        public string EmailAddress
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return email; }
        }

        private string language;

        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        /// <summary>
        /// Wraps the numeric id in a new NorneniaUserId on each read; for objects set up through
        /// Create the value is negative.
        /// </summary>
        public NorneniaUserId Id
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return new NorneniaUserId(id); }
        }

        /// <summary>
        /// Plain int view of Id.Value.
        /// </summary>
        [Obsolete("Use property: Id")]
        public int UserID
        {
            get { return Id.Value; }
        }
        
        #endregion

        [System.Diagnostics.DebuggerStepThrough]
        public User() {}

        public User(string name)
        {
            Name = name;
        }

        #region ADObject members

        public override void SynchronizeProperties(ResultPropertyCollection properties)
        {
            base.SynchronizeProperties(properties);

            // A search result may lack the attribute, so IsDisabled is only updated when the
            // attribute is present.
            if (properties.Contains(AD_USER_ACCOUNTCONTROL_PROPERTY))
            {
                UserAccountFlags flags = (UserAccountFlags)properties[AD_USER_ACCOUNTCONTROL_PROPERTY][0];
                // Tests only the disable bit: for example, 0x202 (normal account plus 0x2) gives
                // true, while 0x200 gives false.
                IsDisabled = (flags & UserAccountFlags.AccountDisable) == UserAccountFlags.AccountDisable;
            }
        }    

        protected override DirectoryEntry GetDirectoryEntry()
        {
            using (new NorneniaStopWatch(logStopWatch, "GetDirectoryEntry()"))
            {
                // The base lookup is tried first; the sAMAccountName search below runs only when
                // it returns null.
                DirectoryEntry de = base.GetDirectoryEntry();
                if (de != null)
                    return de;

                // Without a name there is nothing to search by, so the method returns null.
                if (!string.IsNullOrEmpty(Name))
                {
                    // The name is escaped so that characters with filter meaning, such as an
                    // asterisk or parentheses, match literally instead of changing the query.
                    String ldapQuery = string.Format("(sAMAccountName={0})", EscapeLdapFilterValue(Name));
                    System.DirectoryServices.DirectoryEntry root = Job.GetDirectorySearchEntry();

                    DirectorySearcher ds = new DirectorySearcher(root, ldapQuery);
                    SearchResult sr = ds.FindOne();

                    if (sr != null)
                    {
                        log.InfoFormat("User '{0}' was found in the cache and the directoryobject will be retrieved", Name);

                        de = new DirectoryEntry(sr.Path);

                        // The entry is added to both Job caches, keyed by path and by GUID, before
                        // it is returned.
                        Job.adCachePath.Add(de.Path, de);
                        Job.adCacheGuid.Add(de.Guid, de);

                        return de;
                    }
                }
                return null;
            }
        }   

        /// <summary>
        /// Replaces backslash, asterisk, parentheses and NUL with a backslash followed by their
        /// two-digit hex code, so a*b becomes a\2ab. Every other character is copied unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Bit values of the account-control attribute; this class tests only AccountDisable.
        /// </summary>
        [Flags]
        internal enum UserAccountFlags
        {
            Script                      = 0x00000001,
            AccountDisable              = 0x00000002,
            HomeDirRequired             = 0x00000008,
            Lockout                     = 0x00000010,
            PasswdNotRequired           = 0x00000020,
            PasswdCantChange            = 0x00000040,
            EncryptedTextPwdAllowed     = 0x00000080,
            TempDuplicateAccount        = 0x00000100,
            NormalAccount               = 0x00000200,
            InterdomainTrustAccount     = 0x00000800,
            WorkstationTrustAccount     = 0x00001000,
            ServerTrustAccount          = 0x00002000,
            DontExpirePassword          = 0x00010000,
            MnsLogonAccount             = 0x00020000,
            SmartcardRequired           = 0x00040000,
            TrustedForDelegation        = 0x00080000,
            NotDelegated                = 0x00100000,
            UseDesKeyOnly               = 0x00200000,
            DontRequirePreauth          = 0x00400000,
            PasswordExpired             = 0x00800000,
            TrustedToAuthForDelegation  = 0x01000000,
            NoAuthDataRequired          = 0x02000000
        }
        #endregion

        public override void Create(Guid guid, string samAccountname, string ldappath, AdPropertyMappingList adPropertyMappingList)
        {
            using (new NorneniaStopWatch(logStopWatch, "Create()"))
            {
                // Marks the object as newly added and assigns it the next negative id before
                // storing its directory identity.
                Status.Added = true;
                adIdCounter--;
                id = adIdCounter;
                Guid = guid;
                Name = samAccountname;
                LdapPath = ldappath;
                // A null mapping list leaves Properties unchanged.
                if (adPropertyMappingList != null)
                    Properties = adPropertyMappingList.Clone();
            }
        }
    }
}
