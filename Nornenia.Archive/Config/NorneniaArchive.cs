using System;
using System.Configuration;

namespace Nornenia.Archive
{
    /// <summary>Receives what an archive exports (documents leaving the archive); the WCF service sets its own.</summary>
    public partial interface INorneniaExport
    {
        /// <summary>Called for each exported item URI with the file written for it.</summary>
        void Exported(string itemUri, string filePath);
    }

    /// <summary>
    /// One archive (file store) of the program with its configuration objects: processes, repositories and
    /// tenants, and the paths of its folders. Obtained from <see cref="NorneniaArchiveAccess.Get(string)"/>.
    /// </summary>
    public partial class NorneniaArchive
    {
        public NorneniaArchive(string who, string name, string fileStoreName, string archivePath)
        {
            Who = who;
            Name = name;
            FileStoreName = fileStoreName;
            ArchivePath = archivePath;
            Processes = new ArchiveProcessCollection();
            Repositories = new ArchiveRepositoryCollection();
            Tenants = new ArchiveTenantCollection();
        }

        /// <summary>Who asked for the archive (for the log).</summary>
        public string Who { get; }

        public string Name { get; }

        public string FileStoreName { get; }

        /// <summary>The root path of the archive's repositories (e.g. <c>\\archive\</c>).</summary>
        public string ArchivePath { get; }

        public ArchiveProcessCollection Processes { get; }

        public ArchiveRepositoryCollection Repositories { get; }

        public ArchiveTenantCollection Tenants { get; }

        public INorneniaExport Export { get; set; }

        /// <summary>An application setting, or the default when it is not set.</summary>
        public static string Setting(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public override string ToString()
        {
            return Name + " (" + ArchivePath + ")";
        }
    }
}
