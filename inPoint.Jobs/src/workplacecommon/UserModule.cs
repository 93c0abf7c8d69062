namespace workplacecommon
{
    /// <summary>Names of the user module's special principals (RelocationJobWorker connects to the archive as one).</summary>
    internal static class UserModule
    {
        internal static class SecurityAdminProxy
        {
            /// <summary>
            /// The special administrator the jobs act as: the archive's root user (Nornenia.API.NorneniaUser.GetRootUser()).
            /// </summary>
            internal static readonly string SPECIAL_ADMIN_USER = Nornenia.API.NorneniaUser.GetRootUser().Name;
        }
    }
}
