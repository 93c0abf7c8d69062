using System;
using System.IO;
using log4net;
using log4net.Config;

namespace CommonServer.Code
{
    /// <summary>Start-up helpers of the server program.</summary>
    public static partial class StartupCommon
    {
        private static readonly object _lock = new object();
        private static bool _configured;

        /// <summary>
        /// Configures log4net once from the program's configuration: log4net.config beside the program when it
        /// exists, otherwise the log4net section of the application configuration. With
        /// <paramref name="watch"/> a log4net.config file is watched for changes; <paramref name="force"/>
        /// configures again even when it was done before.
        /// </summary>
        public static void setLog4Net(bool force, bool watch)
        {
            lock (_lock)
            {
                if (_configured && !force)
                    return;
                var repository = LogManager.GetRepository(typeof(StartupCommon).Assembly);
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config");
                if (File.Exists(file))
                {
                    if (watch)
                        XmlConfigurator.ConfigureAndWatch(repository, new FileInfo(file));
                    else
                        XmlConfigurator.Configure(repository, new FileInfo(file));
                }
                else
                {
                    XmlConfigurator.Configure(repository);
                }
                _configured = true;
            }
        }
    }
}
