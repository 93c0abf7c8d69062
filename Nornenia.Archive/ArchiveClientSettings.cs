using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace Nornenia.Archive
{
    /// <summary>
    /// The settings of the archive client, read from the appSettings of a configuration file (or of the
    /// application's own configuration when no file is named):
    /// <list type="bullet">
    /// <item><c>NorneniaArchive.Server</c>: assembly-qualified name of the <see cref="IArchiveServer"/> to create in-process (required).</item>
    /// <item><c>NorneniaArchive.ConnectionString</c>: connection string of the archive database.</item>
    /// <item><c>NorneniaArchive.DatabaseType</c>: engine of that database (a <see cref="Nornenia.DB.DatabaseType"/> name; default PostgreSql).</item>
    /// <item><c>NorneniaArchive.DbSchema</c>: database schema of the archive tables (default nornenia).</item>
    /// <item><c>NorneniaArchive.ContentFolder</c>: folder holding the stored files.</item>
    /// <item><c>NorneniaArchive.Location</c>: location id of the archive server (default 1).</item>
    /// </list>
    /// Every appSettings entry is kept in <see cref="Values"/>, so a server can read further keys of its own.
    /// </summary>
    public partial class ArchiveClientSettings
    {
        public const string KeyServer = "NorneniaArchive.Server";
        public const string KeyConnectionString = "NorneniaArchive.ConnectionString";
        public const string KeyDatabaseType = "NorneniaArchive.DatabaseType";
        public const string KeyDbSchema = "NorneniaArchive.DbSchema";
        public const string KeyContentFolder = "NorneniaArchive.ContentFolder";
        public const string KeyLocation = "NorneniaArchive.Location";

        public ArchiveClientSettings(string configFile, IDictionary<string, string> values)
        {
            ConfigFile = configFile;
            Values = new Dictionary<string, string>(values ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The file the settings came from; null for the application's configuration.</summary>
        public string ConfigFile { get; private set; }

        public IDictionary<string, string> Values { get; private set; }

        public string ServerType
        {
            get { return Get(KeyServer, null); }
        }

        public string ConnectionString
        {
            get { return Get(KeyConnectionString, null); }
        }

        public Nornenia.DB.DatabaseType DatabaseType
        {
            get
            {
                string text = Get(KeyDatabaseType, null);
                if (string.IsNullOrWhiteSpace(text))
                {
                    return Nornenia.DB.DatabaseType.PostgreSql;
                }
                Nornenia.DB.DatabaseType type;
                if (int.TryParse(text, out _) || !Enum.TryParse(text.Trim(), true, out type))
                {
                    throw new ConfigurationErrorsException(string.Format("{0}: unknown database type '{1}'.", KeyDatabaseType, text));
                }
                return type;
            }
        }

        public string DbSchema
        {
            get { return Get(KeyDbSchema, "nornenia"); }
        }

        public string ContentFolder
        {
            get { return Get(KeyContentFolder, null); }
        }

        public short Location
        {
            get
            {
                string text = Get(KeyLocation, null);
                short location;
                if (string.IsNullOrWhiteSpace(text))
                {
                    return 1;
                }
                if (!short.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out location))
                {
                    throw new ConfigurationErrorsException(string.Format("{0}: '{1}' is not a number.", KeyLocation, text));
                }
                return location;
            }
        }

        /// <summary>The value of the key, or <paramref name="defaultValue"/> when it is missing or empty.</summary>
        public string Get(string key, string defaultValue)
        {
            string value;
            return Values.TryGetValue(key, out value) && !string.IsNullOrEmpty(value) ? value : defaultValue;
        }

        /// <summary>The value of the key; a missing or empty value throws ConfigurationErrorsException naming it.</summary>
        public string GetRequired(string key)
        {
            string value = Get(key, null);
            if (value == null)
            {
                throw new ConfigurationErrorsException(string.Format("The archive client setting '{0}' is missing (appSettings of {1}).",
                    key, ConfigFile ?? "the application configuration"));
            }
            return value;
        }

        /// <summary>
        /// Reads the appSettings of <paramref name="configFile"/>; null or empty reads the application's
        /// configuration. A named file that does not exist throws FileNotFoundException.
        /// </summary>
        public static ArchiveClientSettings Load(string configFile)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(configFile))
            {
                foreach (string key in ConfigurationManager.AppSettings.AllKeys)
                {
                    values[key] = ConfigurationManager.AppSettings[key];
                }
                return new ArchiveClientSettings(null, values);
            }

            string file = Path.GetFullPath(configFile);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("The archive client configuration file does not exist.", file);
            }
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = file;
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            foreach (KeyValueConfigurationElement element in configuration.AppSettings.Settings)
            {
                values[element.Key] = element.Value;
            }
            return new ArchiveClientSettings(file, values);
        }
    }
}
