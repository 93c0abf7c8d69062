using System;
using System.IO;
using wpcommon;
using Xunit;

namespace wpcommon.Tests
{
    /// <summary>
    /// ConfigurationFileManager with ConfigurationFileManagerOptions.ConfigFile set reads its settings
    /// from that file. Its static constructor reads the file once, so the test runs in its own
    /// application domain.
    /// </summary>
    public class ConfigFileOptionTests
    {
        [Fact]
        public void SettingsComeFromTheGivenConfigFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "wpcommon-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(file, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"de-AT\"", "\"fr-CH\""));
            AppDomain domain = AppDomain.CreateDomain("ConfigFile", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("file", file);
                domain.DoCallBack(ReadSettings);
                Assert.Equal("fr-ch|dbo", domain.GetData("result"));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        private static void ReadSettings()
        {
            ConfigurationFileManagerOptions.ConfigFile = (string)AppDomain.CurrentDomain.GetData("file");
            AppDomain.CurrentDomain.SetData("result", ConfigurationFileManager.LocaleDefinition + "|" + ConfigurationFileManager.NorneniaDbSchema);
        }
    }
}
