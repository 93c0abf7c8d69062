using Nornenia.Archive.API;

namespace Nornenia.Archive
{
    /// <summary>
    /// The archive server as the client reaches it: it knows the archive users and opens sessions
    /// (<see cref="INorneniaArchive"/>) for them. The implementation is named in the client settings
    /// (<see cref="ArchiveClientSettings.ServerType"/>) and created in-process with the settings as the
    /// only constructor argument.
    /// </summary>
    public partial interface IArchiveServer
    {
        /// <summary>The archive user with this name (case-insensitive), or null.</summary>
        PAUser FindUserByName(string userName);

        /// <summary>
        /// A session for the user on the machine; a null user opens an anonymous server session.
        /// In raw mode documents are stored and read as given (see <see cref="INorneniaArchive.RawMode"/>).
        /// </summary>
        INorneniaArchive Connect(PAUser user, string userMachine, bool rawMode);

        /// <summary>Drops whatever the server keeps of its configuration (archives, units), so the next call reads it again.</summary>
        void ResetConfiguration();
    }
}
