using System;

namespace Nornenia.Archive.Config
{
    /// <summary>
    /// Options for <see cref="Client.ConfigurationService.CreateUnit"/>. Written from the callers in
    /// RepositoryDB (DataAccess.CreateArchiveUnit), which combine them as flags.
    /// </summary>
    [Flags]
    public enum UnitCreationOptions
    {
        None = 0,
        /// <summary>The unit starts without documents (no content is copied from a template unit).</summary>
        EmptyArchiveUnit = 1,
        /// <summary>The unit's tables are not created by the configuration; the caller creates or aligns them.</summary>
        SkipCreateTables = 2,
        /// <summary>The unit is not a copy of another archive unit.</summary>
        NoCopyArchiveUnit = 4,
        /// <summary>The unit's configuration is left out of configuration import and export.</summary>
        NoConfImpExp = 8
    }
}
