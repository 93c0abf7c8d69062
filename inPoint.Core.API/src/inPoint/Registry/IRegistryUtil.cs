using Microsoft.Extensions.Logging;

namespace inPoint.Registry
{
    /// <summary>
    /// Reads settings from the registry (on Mono: Mono's registry store).
    /// </summary>
    public partial interface IRegistryUtil
    {
        /// <summary>
        /// Reads the string value that <paramref name="valuePath"/> names ("[HKEY_...\]key\path\valueName");
        /// <paramref name="defaultValue"/> when the key or value is missing or cannot be read.
        /// </summary>
        string GetStringValue(ILogger logger, string valuePath, string defaultValue, RegistryHive hive, RegistryView view);
    }
}
