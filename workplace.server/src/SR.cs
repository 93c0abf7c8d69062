using System;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace workplace.server
{
    /// <summary>
    /// String resources of the workplace server: the constants are the
    /// resource names, <see cref="GetString(string)"/> reads the text from the resource table
    /// "workplace.server.SR" of this assembly (src/SR.resx); an unknown name fails with a clear
    /// exception.
    /// </summary>
    internal static class SR
    {
        internal const string Startup = "Startup";
        internal const string ServerStartup = "ServerStartup";
        internal const string TransferentServerIsInitializing = "TransferentServerIsInitializing";
        internal const string ModuleLoadingLogMessage = "ModuleLoadingLogMessage";
        internal const string ExceptionLoadingModules = "ExceptionLoadingModules";

        internal const string ResourceTableName = "workplace.server.SR";
        internal const string NotAvailableMessage = "string resource of workplace.server (SR) not found";

        private static readonly ResourceManager resources = new ResourceManager(ResourceTableName, typeof(SR).Assembly);

        internal static string GetString(string name)
        {
            return GetString(name, Thread.CurrentThread.CurrentUICulture);
        }

        internal static string GetString(string name, CultureInfo culture)
        {
            try
            {
                string text = resources.GetString(name, culture);
                if (text != null)
                    return text;
            }
            catch (MissingManifestResourceException)
            {
            }
            throw new NotSupportedException(NotAvailableMessage + " (resource '" + name + "')");
        }
    }
}
