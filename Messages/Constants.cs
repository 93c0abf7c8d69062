namespace Messages
{
    /// <summary>
    /// Fixed names the Unify service looks up by (UnifyWcf.GlobalSite_Create).
    /// </summary>
    public static partial class Constants
    {
        /// <summary>WebDAV name of the archive site, below which global sites are created.</summary>
        public const string ARCHIVE = "Archive";

        /// <summary>Name of the group every user belongs to (as SecurityManager looks it up).</summary>
        public const string EVERYONE = "Everyone";
    }
}
