namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Value of the setting CleanupKeepVersions (IP_SETTINGS, parsed by name, case ignored): which versions
    /// of a document the version clean-up job (VersionCleanUpJob) keeps besides the first one. The count
    /// comes from the setting CleanupKeepVersionsFolder.
    /// </summary>
    public enum CleanupKeepVersionType
    {
        /// <summary>No clean-up for the item.</summary>
        NoSetting = 0,
        /// <summary>The last N versions.</summary>
        KeepLastVersions = 1,
        /// <summary>The last N versions of each day.</summary>
        KeepDaysVersions = 2,
        /// <summary>The last N versions of each user.</summary>
        KeepUserVersions = 3,
    }
}
