using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Archive
{
    /// <summary>
    /// The archives (file stores) of the program and the paths of their folders. The paths come from the
    /// settings NorneniaArchive.ArchivePath, .TemporaryFilePath, .TemporaryDatafilePath, .MailPath and
    /// .ZipPath; a file store's own root from NorneniaArchive.ArchivePath.&lt;file store&gt;.
    /// </summary>
    public partial class NorneniaArchiveAccess
    {
        /// <summary>Setting: when true, the shadow folders of a repository belong to its own user and tenant (else to user 1, tenant 1).</summary>
        public string SettingUseSameUserTenantIDForShadowFolders => "NorneniaArchive.UseSameUserTenantIDForShadowFolders";

        private static readonly object _archivesLock = new object();
        private static readonly List<NorneniaArchive> _archives = new List<NorneniaArchive>();

        public string ArchivePath => NorneniaArchive.Setting("NorneniaArchive.ArchivePath", @"\\archive\");

        public string TemporaryFilePath => NorneniaArchive.Setting("NorneniaArchive.TemporaryFilePath", @"\\archive\tmp\");

        public string TemporaryDatafilePath => NorneniaArchive.Setting("NorneniaArchive.TemporaryDatafilePath", @"\\archive\tmpdata\");

        public string MailPath => NorneniaArchive.Setting("NorneniaArchive.MailPath", @"\\archive\mail\");

        public string ZipPath => NorneniaArchive.Setting("NorneniaArchive.ZipPath", @"\\archive\zip\");

        /// <summary>The archives opened so far (the default one first).</summary>
        public IList<NorneniaArchive> Current
        {
            get
            {
                lock (_archivesLock)
                    return _archives.ToList();
            }
        }

        /// <summary>The default archive.</summary>
        public NorneniaArchive Get(string who)
        {
            return Get(who, "default", null);
        }

        /// <summary>The archive with this name and file store; opened once and then shared.</summary>
        public NorneniaArchive Get(string who, string archiveName, string fileStoreName)
        {
            string name = string.IsNullOrEmpty(archiveName) ? "default" : archiveName;
            lock (_archivesLock)
            {
                NorneniaArchive found = _archives.FirstOrDefault(a =>
                    string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(a.FileStoreName ?? "", fileStoreName ?? "", StringComparison.OrdinalIgnoreCase));
                if (found != null)
                    return found;
                string path = string.IsNullOrEmpty(fileStoreName)
                    ? ArchivePath
                    : NorneniaArchive.Setting("NorneniaArchive.ArchivePath." + fileStoreName, ArchivePath);
                found = new NorneniaArchive(who, name, fileStoreName, path);
                _archives.Add(found);
                return found;
            }
        }
    }
}
