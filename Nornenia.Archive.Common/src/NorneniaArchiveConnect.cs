using System;
using Nornenia.Archive.API;

namespace Nornenia.Archive.Common
{
    public partial class NorneniaArchiveConnect
    {
        /// <summary>
        /// One instance is shared by every caller in the process; all logins and user lookups go
        /// through it until LoadConfiguration replaces it.
        /// </summary>
        private static NorneniaArchiveAccess _archive;

        /// <summary>
        /// Create a new NorneniaArchiveAccess instance using connection data from the 
        /// configuration and perform an anonymous login
        /// </summary>
        [Obsolete("Use the method 'GetNorneniaArchiveAnonymous' instead!")]
        public static INorneniaArchive GetNorneniaArchive()
        {
            // Kept so older callers still compile; it behaves exactly like
            // GetNorneniaArchiveAnonymous.
            return GetNorneniaArchiveAnonymous();
        }

        /// <summary>
        /// Lazy initialization of NorneniaArchiveAccess instance using connection data from the 
        /// configuration
        /// </summary>
        private static NorneniaArchiveAccess NorneniaArchive
        {
            get
            {
                // The check is not locked, so two threads on first use can each build an instance;
                // the last assignment wins and the other is discarded.
                if (_archive == null)
                {
                    _archive = ArchiveClient.CreateFromConfig().Connect();
                }

                return _archive;
            }
        }

        /// <summary>
        /// Create a new NorneniaArchiveAccess instance and perform a login with the specified user data
        /// </summary>
        /// <param name="user">NORNENIA database user</param>
        [Obsolete("Prefer the overload with the PAUser as argument!")]
        public static INorneniaArchive GetNorneniaArchive(string user)
        {
            // An empty machine name is passed here, not the local host name that the PAUser
            // overload uses.
            return GetNorneniaArchive(user, "");
        }

        /// <summary>
        /// Create a new NorneniaArchiveAccess instance and perform a login with the specified user data
        /// </summary>
        /// <param name="user">NORNENIA database user</param>
        /// <param name="userMachine">User's computer hostname</param>
        [Obsolete("Prefer the overload with the PAUser as argument!")]
        public static INorneniaArchive GetNorneniaArchive(string user, string userMachine)
        {
            // Null or empty names are passed on unchanged, because calling ToLower on null would
            // throw; any other name is lowercased, so "Smith" logs in as "smith".
            string userName = string.IsNullOrEmpty(user) ? user : user.ToLower();
            return NorneniaArchive.Connect(userName, userMachine);
        }

        /// <summary>
        /// Create a new NorneniaArchiveAccess instance and perform a login with the specified user data
        /// </summary>
        /// <param name="user">NORNENIA database user</param>
        /// <param name="userId">User ID</param>
        [Obsolete("Prefer the overload with the PAUser as argument!")]
        public static INorneniaArchive GetNorneniaArchive(string user, int userId)
        {
            // As with the overload above, the machine name defaults to empty rather than the local
            // host name.
            return GetNorneniaArchive(user, userId, "");
        }

        /// <summary>
        /// Create a new NorneniaArchiveAccess instance and perform a login with the specified user data
        /// </summary>
        /// <param name="user">NORNENIA database user</param>
        /// <param name="userId">User ID</param>
        /// <param name="userMachine">User's computer hostname</param>
        [Obsolete("Prefer the overload with the PAUser as argument!")]
        public static INorneniaArchive GetNorneniaArchive(string user, int userId, string userMachine)
        {
            string userName = string.IsNullOrEmpty(user) ? user : user.ToLower();
            return NorneniaArchive.Connect(userName, userId, userMachine);
        }

        /// <summary>
        /// Create a new NorneniaArchiveAccess instance and perform a login with the specified user data
        /// </summary>
        /// <param name="user">NORNENIA database user</param>
        /// <param name="userId">User ID</param>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="userMachine">User's computer hostname</param>
        [Obsolete("Prefer the overload with the PAUser as argument!")]
        public static INorneniaArchive GetNorneniaArchive(string user, int userId, int tenantId, string userMachine)
        {
            string userName = string.IsNullOrEmpty(user) ? user : user.ToLower();
            return NorneniaArchive.Connect(userName, userId, tenantId, userMachine);
        }

        /// <summary>
        /// Create a new NorneniaArchiveAccess instance and perform a login with the specified user data
        /// </summary>
        /// <param name="user">NORNENIA database user</param>
        /// <param name="userMachine">User's computer hostname</param>
        public static INorneniaArchive GetNorneniaArchive(PAUser user, string userMachine = null)
        {
            // Only null picks the local host name; an empty string is passed on as given.
            if (userMachine == null)
            {
                userMachine = Environment.MachineName;
            }

            // Unlike the string overloads, this one always passes 0 as the third argument and does
            // not lowercase the name.
            return NorneniaArchive.Connect(user, userMachine, 0);
        }

        /// <summary>
        /// Find a user in the backend database
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>found user or null if not found</returns>
        public static PAUser FindUserByName(string userName)
        {
            // Returns null when no user matches, while GetUserByName is documented as returning
            // the found user.
            return NorneniaArchive.FindUserByName(userName);
        }

        /// <summary>
        /// Find a user in the backend database
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>found user</returns>
        public static PAUser GetUserByName(string userName)
        {
            return NorneniaArchive.GetUserByName(userName);
        }

        /// <summary>
        /// Create a new NorneniaArchiveAccess instance and perform an anonymous login
        /// </summary>
        public static INorneniaArchive GetNorneniaArchiveAnonymous()
        {
            // Each call makes a new anonymous login through the shared instance, which is built on
            // first use.
            return NorneniaArchive.ConnectForServerAnonymous();
        }

        /// <summary>
        /// Recreate the NorneniaArchiveAccess instance using connection data from the specified configuration file
        /// </summary>
        /// <param name="configFile">Configuration file</param>
        public static void LoadConfiguration(string configFile)
        {
            // Clearing first means that if building from the new file throws, the next use of the
            // shared instance rebuilds from the default configuration rather than keeping the old
            // one.
            _archive = null;
            _archive = ArchiveClient.CreateFromConfig(configFile).Connect();
        }
    }
}
