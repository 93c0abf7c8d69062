namespace wpcommon
{
    // Captions of the keys a user is looked up by (user module, Manager.FindPrincipal),
    // used in the "User with <caption> "<value>" not found." message.
    public static partial class ConfigurationFileManagerOptions
    {
        public const string CaptionMsdatName = "MSDAT name";
        public const string CaptionGuidName = "GUID";
        public const string CaptionLdapPathName = "LDAP path";
        public const string CaptionDeprecatedMsdatName = "MSDAT name (deprecated)";
        public const string CaptionInternalKeyName = "internal key";
    }
}
