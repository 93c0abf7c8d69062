using System;
using System.Data;

namespace workplace
{
    public static partial class Utilities
    {
        /// <summary>
        /// Creates the settings of users that have none (called by the ACL module when it synchronizes
        /// on a client: <c>Utilities.CreateUserSettings(null, 0)</c>). What it writes is not part of the
        /// project, so it fails with a clear exception; the ACL module logs it and goes on.
        /// </summary>
        public static void CreateUserSettings(IDbConnection connection, int userId)
        {
            throw new NotSupportedException("workplace.Utilities.CreateUserSettings is not part of the project (user settings creation on ACL synchronization).");
        }
    }
}
