using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using log4net;

namespace Nornenia.Config
{
    /// <summary>
    /// Reads one configuration section of type <typeparamref name="T"/> from a .config file and, with
    /// <see cref="LoadAndWatch"/>, reads it again whenever the file changes.
    /// The section is looked up by the name in <see cref="NorneniaConfigSectionNameAttribute"/>
    /// (the class name without the attribute); when no section of that name and type is declared,
    /// the first declared section of type <typeparamref name="T"/> is taken. Without a file name the
    /// application's own configuration file is read.
    /// </summary>
    public partial class NorneniaConfigLoader<T> where T : NorneniaConfigSectionBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NorneniaConfigLoader<T>));

        private readonly object _sync = new object();
        private FileSystemWatcher _watcher;
        private bool _watchReplacesPasswords;

        public delegate void ConfigChangedEvt();

        /// <summary>
        /// Raised after the watched file was read again and the new section is in
        /// <see cref="NorneniaSection"/>. Not raised when the new file cannot be read; the previous
        /// section then stays.
        /// </summary>
        public event ConfigChangedEvt ConfigChanged;

        /// <summary>The file read last (full path).</summary>
        public string FilePath { get; private set; }

        /// <summary>The section read last; null when the file holds none.</summary>
        public T NorneniaSection { get; private set; }

        /// <summary>
        /// Reads the section from <paramref name="configFile"/> (null or empty: the application's
        /// configuration file) and keeps it in <see cref="NorneniaSection"/>. Returns null when the
        /// file does not exist or holds no such section. With <paramref name="replacePasswordWithCrypted"/>
        /// plain passwords in the section are replaced by their encrypted form and the file is saved;
        /// a file that cannot be written is only logged.
        /// </summary>
        public T Load(string configFile = null, bool replacePasswordWithCrypted = false)
        {
            string file = ResolveFile(configFile);
            T section = null;

            if (File.Exists(file))
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = file;
                System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                section = FindSection(configuration);

                if (section != null && replacePasswordWithCrypted && section.ReplacePasswordsWithCrypted())
                {
                    try
                    {
                        configuration.Save(ConfigurationSaveMode.Modified);
                    }
                    catch (Exception exc)
                    {
                        Log.Warn("Plain passwords in " + file + " could not be replaced by encrypted ones: " + exc.Message, exc);
                    }
                }
                section?.Clean();
            }
            else
            {
                Log.Warn("Configuration file " + file + " does not exist.");
            }

            lock (_sync)
            {
                FilePath = file;
                NorneniaSection = section;
            }
            return section;
        }

        /// <summary>
        /// Like <see cref="Load"/>, then watches the file: each change reads it again (with the same
        /// password option) and raises <see cref="ConfigChanged"/>.
        /// </summary>
        public T LoadAndWatch(string configFile = null, bool replacePasswordWithCrypted = false)
        {
            T section = Load(configFile, replacePasswordWithCrypted);
            Watch(replacePasswordWithCrypted);
            return section;
        }

        /// <summary>
        /// Reads the section from a file; null when the file holds none.
        /// </summary>
        public static T LoadFromFile(string configFile)
        {
            return new NorneniaConfigLoader<T>().Load(configFile);
        }

        /// <summary>The section name looked up first.</summary>
        public static string SectionName
        {
            get
            {
                NorneniaConfigSectionNameAttribute attribute = typeof(T).GetCustomAttribute<NorneniaConfigSectionNameAttribute>(false);
                return attribute != null && !string.IsNullOrEmpty(attribute.Name) ? attribute.Name : typeof(T).Name;
            }
        }

        private static string ResolveFile(string configFile)
        {
            if (string.IsNullOrEmpty(configFile))
            {
                configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            }
            return Path.GetFullPath(configFile);
        }

        private static T FindSection(System.Configuration.Configuration configuration)
        {
            // A declared section of that name that cannot be read throws ConfigurationErrorsException
            // to the caller.
            T section = configuration.GetSection(SectionName) as T;
            return section ?? FindSectionOfType(configuration.Sections, configuration.SectionGroups);
        }

        private static T FindSectionOfType(ConfigurationSectionCollection sections, ConfigurationSectionGroupCollection groups)
        {
            for (int i = 0; i < sections.Count; i++)
            {
                try
                {
                    if (sections[i] is T found)
                    {
                        return found;
                    }
                }
                catch (Exception ex) when (ex is ConfigurationErrorsException || ex is NotImplementedException)
                {
                    // A section whose type cannot be loaded is not the one looked for (Mono's machine-wide
                    // sections such as system.net/requestCaching throw NotImplementedException when read).
                }
            }
            for (int i = 0; i < groups.Count; i++)
            {
                T found = FindSectionOfType(groups[i].Sections, groups[i].SectionGroups);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void Watch(bool replacePasswordWithCrypted)
        {
            lock (_sync)
            {
                _watchReplacesPasswords = replacePasswordWithCrypted;
                if (_watcher != null)
                {
                    _watcher.Dispose();
                    _watcher = null;
                }

                string directory = Path.GetDirectoryName(FilePath);
                if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                {
                    return;
                }

                _watcher = new FileSystemWatcher(directory, Path.GetFileName(FilePath));
                _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size;
                _watcher.Changed += OnFileChanged;
                _watcher.Created += OnFileChanged;
                _watcher.Renamed += OnFileChanged;
                _watcher.EnableRaisingEvents = true;
            }
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                string file;
                bool replacePasswords;
                lock (_sync)
                {
                    file = FilePath;
                    replacePasswords = _watchReplacesPasswords;
                }
                Load(file, replacePasswords);
            }
            catch (Exception exc)
            {
                Log.Error("Changed configuration file " + e.FullPath + " cannot be read; the previous settings stay in use.", exc);
                return;
            }
            ConfigChanged?.Invoke();
        }
    }
}
