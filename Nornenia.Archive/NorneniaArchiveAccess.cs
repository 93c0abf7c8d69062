using System;
using System.IO;
using Nornenia.Archive.API;

namespace Nornenia.Archive
{
    /// <summary>
    /// Access to one archive server: finds its users and opens sessions (<see cref="INorneniaArchive"/>) for
    /// them. One instance is shared by a process; every Connect opens a new session.
    /// </summary>
    public partial class NorneniaArchiveAccess
    {
        private readonly IArchiveServer _server;

        public NorneniaArchiveAccess(IArchiveServer server)
        {
            _server = server ?? throw new ArgumentNullException(nameof(server));
        }

        public IArchiveServer Server
        {
            get { return _server; }
        }

        /// <summary>The user with this name, or null.</summary>
        public PAUser FindUserByName(string userName)
        {
            return string.IsNullOrEmpty(userName) ? null : _server.FindUserByName(userName);
        }

        /// <summary>The user with this name; an unknown name throws ArgumentException.</summary>
        public PAUser GetUserByName(string userName)
        {
            PAUser user = FindUserByName(userName);
            if (user == null)
            {
                throw new ArgumentException(string.Format("The archive user '{0}' does not exist.", userName), nameof(userName));
            }
            return user;
        }

        /// <summary>A session for the user found by name; a null or empty name opens an anonymous session.</summary>
        public INorneniaArchive Connect(string userName, string userMachine)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return _server.Connect(null, userMachine, false);
            }
            return _server.Connect(GetUserByName(userName), userMachine, false);
        }

        /// <summary>A session for the user with this name and id, in the tenant the server knows for it (0 for a new user).</summary>
        public INorneniaArchive Connect(string userName, int userId, string userMachine)
        {
            PAUser known = FindUserByName(userName);
            int tenantId = known != null && known.Id == userId ? known.TenantId : 0;
            return Connect(userName, userId, tenantId, userMachine);
        }

        public INorneniaArchive Connect(string userName, int userId, int tenantId, string userMachine)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return _server.Connect(null, userMachine, false);
            }
            return _server.Connect(new PAUser(userId, userName, tenantId), userMachine, false);
        }

        /// <summary>A session for the user; <paramref name="flags"/> is reserved and must be 0.</summary>
        public INorneniaArchive Connect(PAUser user, string userMachine, int flags)
        {
            CheckFlags(flags);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            return _server.Connect(user, userMachine, false);
        }

        /// <summary>A session in raw mode: documents are stored and read as given.</summary>
        public INorneniaArchive ConnectRaw(PAUser user, string userMachine, int flags = 0)
        {
            CheckFlags(flags);
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            return _server.Connect(user, userMachine, true);
        }

        /// <summary>An anonymous session of the server itself, from this machine.</summary>
        public INorneniaArchive ConnectForServerAnonymous()
        {
            return _server.Connect(null, Environment.MachineName, false);
        }

        private static void CheckFlags(int flags)
        {
            if (flags != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(flags), flags, "No connection flags are defined; pass 0.");
            }
        }

        /// <summary>File helpers over an archive session.</summary>
        public static partial class NorneniaArchiveHelper
        {
            /// <summary>
            /// Writes the stored file into <paramref name="targetFolder"/> (created if missing) under its own
            /// name and returns the path; an existing file of that name gets a numbered name ("a (1).txt").
            /// </summary>
            public static string DownloadFile(INorneniaArchive archive, INorneniaFileInfo fileInfo, string targetFolder)
            {
                if (archive == null)
                {
                    throw new ArgumentNullException(nameof(archive));
                }
                if (fileInfo == null)
                {
                    throw new ArgumentNullException(nameof(fileInfo));
                }
                Directory.CreateDirectory(targetFolder);
                using (FileOut file = archive.GetFile(fileInfo.Id))
                {
                    string name = Path.GetFileName(string.IsNullOrEmpty(fileInfo.Name) ? file.FileName : fileInfo.Name);
                    if (string.IsNullOrEmpty(name))
                    {
                        name = fileInfo.Id.ToString();
                    }
                    string path = Path.Combine(targetFolder, name);
                    for (int i = 1; File.Exists(path); i++)
                    {
                        path = Path.Combine(targetFolder, string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(name), i, Path.GetExtension(name)));
                    }
                    using (FileStream target = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                    {
                        file.File.CopyTo(target);
                    }
                    return path;
                }
            }
        }
    }
}
