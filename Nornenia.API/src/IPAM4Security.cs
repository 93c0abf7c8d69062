/*
 * Declares what the platform exposes about a group (id, name, mail, kind flags) and about a user
 * (typed id, names, language, mail).
 */
using System;

namespace Nornenia.API
{
    public interface INornenia4Group
    {
        int GroupID { get; }
        string GroupName { get; }
        string Email { get; }
        bool OwnGroup { get; }
        bool Predefined { get; }
        bool IsRootGroup { get; }
        bool IsNorneniaWorld { get; }
    }

    public interface INornenia4User
    {
        NorneniaUserId Id { get; }

        string Name { get; }

        string DownLevelLogonName { get; }

        string FullName { get; }

        string Language { get; }

        string EmailAddress { get; }


        #region Backwards Compatibility

        /// <summary>
        /// Obsolete without the error flag, so uses still compile with a warning; UserID is an int,
        /// while its replacement Id is a NorneniaUserId.
        /// </summary>
        [Obsolete("Use property: Id")]
        int UserID { get; }

        [Obsolete("Use property: Name")]
        string LoginName { get; }

        [Obsolete("Use property: EmailAddress")]
        string Email { get; }

        #endregion
    }
}
