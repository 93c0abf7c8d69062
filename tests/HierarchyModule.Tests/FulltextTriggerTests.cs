/*
 * Checks the Oracle full-text trigger names made for a forty-character site name. It writes a
 * temporary configuration with one Oracle archive, runs the naming in a new application domain,
 * passes the file path in and the joined names out through domain data, then unloads the domain
 * and deletes the file.
 */
using System;
using System.IO;
using Xunit;

namespace HierarchyModule.Tests
{
    /// <summary>
    /// Full-text trigger names on an Oracle system archive. The configuration is read once per
    /// application domain, so the names are made in a domain of their own.
    /// </summary>
    public class FulltextTriggerTests
    {
        [Fact]
        public void OracleTriggerNamesOfALongSiteFitInThirtyCharacters()
        {
            string file = Path.Combine(Path.GetTempPath(), "hierarchy-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(file, @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""NorneniaConfigSection"" type=""Nornenia.Archive.NorneniaConfigSection, Nornenia"" />
  </configSections>
  <NorneniaConfigSection defaultArchive=""1"">
    <archives>
      <add id=""1"" name=""SYSTEM"" dbType=""Oracle"" dbScheme=""NORNENIA"" connectionString=""Data Source=orcl"" />
    </archives>
  </NorneniaConfigSection>
</configuration>");
            // The new domain reuses the current setup information so it can load the same
            // assemblies.
            AppDomain domain = AppDomain.CreateDomain("Oracle", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("file", file);
                // The callback is a static method, so no instance has to cross into the other
                // domain.
                domain.DoCallBack(MakeTriggerNames);
                // Each name is 30 characters: "FT_" (3) plus the site's first 20 characters plus
                // "_TU" (3) plus "_INS", "_UPD" or "_DEL" (4).
                Assert.Equal("FT_SITE_WITH_A_NAME_OF__TU_INS|FT_SITE_WITH_A_NAME_OF__TU_UPD|FT_SITE_WITH_A_NAME_OF__TU_DEL", domain.GetData("result"));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        private static void MakeTriggerNames()
        {
            // The configuration file must be set before the first read in this domain, because it
            // is read only once.
            wpcommon.ConfigurationFileManagerOptions.ConfigFile = (string)AppDomain.CurrentDomain.GetData("file");
            FulltextTrigger.GetTriggerName("SITE_WITH_A_NAME_OF_FORTY_CHARACTERS_XYZ", "_TU", out string insert, out string update, out string delete);
            // The three names go back as a single |-joined string.
            AppDomain.CurrentDomain.SetData("result", insert + "|" + update + "|" + delete);
        }
    }
}
