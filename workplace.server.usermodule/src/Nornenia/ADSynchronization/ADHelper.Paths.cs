namespace Nornenia.ADSynchronization
{
    /// <summary>Directory path prefixes (ADSI providers) used by the synchronisation.</summary>
    public static partial class ADHelper
    {
        public const string LDAP = "LDAP://";
        public const string GC = "GC://";
        /// <summary>The root DSE entry of the default domain controller.</summary>
        public const string RootDSE = LDAP + "RootDSE";
    }
}
