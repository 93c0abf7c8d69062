namespace inPoint.Core
{
    /// <summary>
    /// Names of the texts in inPoint.Core.Properties.Resources (read through ResourceString.Localized).
    /// </summary>
    public static partial class CyroRelCoreAPIStringsResources
    {
        public const string AuthorizationFail = nameof(AuthorizationFail);
        public const string LogGetAvatarForUser = nameof(LogGetAvatarForUser);
        public const string LogGetDetailsForCurrentlyLoggedUser = nameof(LogGetDetailsForCurrentlyLoggedUser);
        public const string LogGetDetailsForSingleUser = nameof(LogGetDetailsForSingleUser);
    }
}
