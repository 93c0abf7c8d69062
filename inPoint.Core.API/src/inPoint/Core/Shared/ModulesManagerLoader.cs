/*
 * Runs one-time application startup from a service-collection extension. If a config path is
 * given, it must exist. The path is then stored in ConfigurationFileManagerOptions.ConfigFile, and
 * a notification configuration manager is built from it. Next, the database version is verified
 * unless the in-memory EF provider is configured. Last, the object from Manager.instance() is
 * initialized with SBMode off. Any failure is logged as critical and rethrown, so startup cannot
 * go on half-initialized.
 */
using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using workplace.server;
using wpcommon;

namespace inPoint.Core.Shared
{
    /// <summary>
    ///     Loader for all usermanagers
    /// </summary>
    public static class ModulesManagerLoader
    {
        /// <summary>
        ///     Add modules managers to service
        /// </summary>
        /// <param name="services">Provided all services</param>
        public static void AddModulesManager(this IServiceCollection services, string configFile, ILogger logger)
        {
            try
            {
                if (!string.IsNullOrEmpty(configFile))
                {
                    if (!File.Exists(configFile))
                    {
                        logger.LogCritical("inPoint.Core confs not found {configFile}", new object[] {configFile});
                        // This exception is caught by the catch below, logged a second time as
                        // critical, and then rethrown to the caller.
                        throw new ArgumentException("inPoint.Core confs not found=" + configFile);
                    }

                    logger.LogInformation("Service file= {0}", configFile);
                    ConfigurationFileManagerOptions.ConfigFile = configFile;
                    var connStrManager =
                        new Ixvavik.Notification.NotificationConfigurationManager(configFile);
                }
                else
                {
                    // A null or empty path skips the file checks, but the version check and
                    // manager initialization below still run.
                    logger.LogWarning("Config file is null probably we are running test for Entity framework");
                }

                logger.LogInformation("Initialize application");
                // The version check is skipped only for the EF in-memory database type; every
                // other type is verified before the manager is initialized.
                if (!(ConfigurationFileManager.NorneniaDbType == Nornenia.DB.DatabaseType.EF_InMemoryProvider))
                {
                    IPVersion.VerifyDBVersion();
                }

                var manager = Manager.instance();
                manager.SBMode = false;
                manager.initialized();
            }
            catch (Exception ex)
            {
                logger.LogCritical(ex, "Couldn't initialize application.");
                // A bare throw passes the original exception on with its stack trace intact.
                throw;
            }
        }
    }
}
