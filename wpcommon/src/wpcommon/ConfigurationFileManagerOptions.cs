/*
 * Stores one static, settable configuration file path shared by the whole process.
 */
using wpcommon;

namespace wpcommon
{
    public static partial class ConfigurationFileManagerOptions
    {
        public static string ConfigFile { get; set; }
    }
}
