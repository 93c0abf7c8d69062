using System;
using System.IO;
using log4net;

namespace Nornenia.Audit.Rules
{
    /// <summary>
    /// Receives the audit entries of the application (one instance per process). Which actions are
    /// audited is decided by the callers (DBAuditModule and its AuditConfiguration section); every
    /// entry given to <see cref="AddLogEntry"/> is written, as one line, to the log4net logger
    /// "Nornenia.Audit", together with the audit database it belongs to.
    /// </summary>
    public partial class Manager
    {
        private static readonly ILog AuditLog = LogManager.GetLogger("Nornenia.Audit");
        private static readonly Lazy<Manager> instance = new Lazy<Manager>(() => new Manager());

        private Manager()
        {
        }

        public static Manager Instance
        {
            get { return instance.Value; }
        }

        /// <summary>The configuration file the audit settings were read from; null before <see cref="LoadConfiguration"/>.</summary>
        public static string ConfigFile { get; private set; }

        /// <summary>Connection string of the database the entries belong to.</summary>
        public string DefaultDbConnString { get; set; }

        public string DefaultDbSchema { get; set; }

        /// <summary>Database type name (Nornenia.DB.DatabaseType as text).</summary>
        public string DefaultDbType { get; set; }

        /// <summary>
        /// Takes the audit settings from <paramref name="configFile"/> (the application's explicit
        /// configuration file). Throws FileNotFoundException for a file that does not exist.
        /// </summary>
        public static void LoadConfiguration(string configFile)
        {
            if (!File.Exists(configFile))
            {
                throw new FileNotFoundException("Audit configuration file not found.", configFile);
            }
            ConfigFile = Path.GetFullPath(configFile);
        }

        /// <summary>
        /// Writes the entry. A null entry throws ArgumentNullException.
        /// </summary>
        public void AddLogEntry(AuditLogEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }
            AuditLog.Info(string.Format("[{0} {1}] {2}", DefaultDbType, DefaultDbSchema, entry));
        }
    }
}
