using System;
using System.Configuration;
using System.Reflection;

namespace Nornenia.Archive
{
    /// <summary>
    /// Entry to the archive server: built from the client settings of a configuration file, it creates the
    /// configured server (<see cref="ArchiveClientSettings.ServerType"/>) in-process and hands out the
    /// access (<see cref="NorneniaArchiveAccess"/>) through which users log in.
    /// </summary>
    public partial class ArchiveClient
    {
        public ArchiveClient(ArchiveClientSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public ArchiveClientSettings Settings { get; private set; }

        /// <summary>A client for the settings of the application's own configuration.</summary>
        public static ArchiveClient CreateFromConfig()
        {
            return CreateFromConfig(null);
        }

        /// <summary>A client for the settings of the configuration file; null or empty means the application's configuration.</summary>
        public static ArchiveClient CreateFromConfig(string configFile)
        {
            return new ArchiveClient(ArchiveClientSettings.Load(configFile));
        }

        /// <summary>
        /// Creates the configured archive server and returns the access to it. A missing setting, a type
        /// that cannot be loaded or one that is no <see cref="IArchiveServer"/> throws ConfigurationErrorsException.
        /// </summary>
        public NorneniaArchiveAccess Connect()
        {
            return new NorneniaArchiveAccess(CreateServer());
        }

        private IArchiveServer CreateServer()
        {
            string typeName = Settings.GetRequired(ArchiveClientSettings.KeyServer);
            Type type;
            try
            {
                type = Type.GetType(typeName, true);
            }
            catch (Exception ex)
            {
                throw new ConfigurationErrorsException(string.Format("The archive server type '{0}' ({1}) cannot be loaded: {2}",
                    typeName, ArchiveClientSettings.KeyServer, ex.Message), ex);
            }
            if (!typeof(IArchiveServer).IsAssignableFrom(type))
            {
                throw new ConfigurationErrorsException(string.Format("The archive server type '{0}' ({1}) does not implement {2}.",
                    typeName, ArchiveClientSettings.KeyServer, typeof(IArchiveServer).FullName));
            }
            try
            {
                return (IArchiveServer)Activator.CreateInstance(type, Settings);
            }
            catch (TargetInvocationException ex)
            {
                throw new ConfigurationErrorsException(string.Format("The archive server '{0}' could not start: {1}",
                    typeName, ex.InnerException?.Message), ex.InnerException ?? ex);
            }
        }
    }
}
