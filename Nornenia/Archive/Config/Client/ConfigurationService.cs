using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Nornenia.Archive.Config.Client
{
    /// <summary>
    /// Read access to the archive configuration. The configuration is read from the given file
    /// (an XML list of &lt;Archive&gt; elements under &lt;Archives&gt;); with no file, or a file
    /// that does not exist, the configuration is empty.
    /// </summary>
    public partial class ConfigurationService
    {
        private readonly List<Archive> archives;

        public ConfigurationService(string configFile)
        {
            ConfigFile = configFile;
            archives = Load(configFile);
        }

        public string ConfigFile { get; }

        /// <summary>The configured archives (a copy of the list; the archive objects are the configuration's own).</summary>
        public Archive[] GetArchives()
        {
            return archives.ToArray();
        }

        /// <summary>
        /// Returns the archive with the id; an unknown id throws ArgumentException.
        /// </summary>
        public Archive GetArchiveById(short id)
        {
            Archive archive = archives.FirstOrDefault(a => a.Id == id);
            if (archive == null)
            {
                throw new ArgumentException(string.Format("Archive with id {0} is not configured", id), nameof(id));
            }
            return archive;
        }

        private static List<Archive> Load(string configFile)
        {
            if (string.IsNullOrEmpty(configFile) || !File.Exists(configFile))
            {
                return new List<Archive>();
            }

            XmlSerializer serializer = new XmlSerializer(typeof(List<Archive>), new XmlRootAttribute("Archives"));
            using (FileStream stream = File.OpenRead(configFile))
            {
                return (List<Archive>)serializer.Deserialize(stream) ?? new List<Archive>();
            }
        }
    }
}
