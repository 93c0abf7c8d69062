/*
 * Checks ConfigurationFileManager's static settings against this test project's configuration
 * file: database schema and type, archives, string settings and file associations. It also checks
 * that the section handler rejects an unknown encoding. The last two tests write a temporary
 * script file and read it through ConfigurationDBScript.GetLines, checking how statements are
 * split and how placeholder prefixes are replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Ixvavik.Core;
using Nornenia.DB;
using wpcommon;
using Xunit;

namespace wpcommon.Tests
{
    /// <summary>
    /// ConfigurationFileManager reads the application's configuration file (App.config of this
    /// project: archives, gateway.wpcommon settings, file associations).
    /// </summary>
    public class ConfigurationFileManagerTests
    {
        [Fact]
        public void ArchivesComeFromTheConfigurationFile()
        {
            Assert.Equal("dbo", ConfigurationFileManager.NorneniaDbSchema);
            // Archive 1 is configured for PostgreSQL.
            Assert.Equal(DatabaseType.PostgreSql, ConfigurationFileManager.GetDbType(1));
            Assert.Contains("Password=secret", ConfigurationFileManager.NorneniaDbConnectionstring);

            // Only active archives unless all states are asked for; an unknown id throws.
            Assert.Equal(new short[] { 1 }, ConfigurationFileManager.ListArchives(false).Select(a => a.Id).ToArray());
            // Asking for all states counts the inactive archive too, giving two.
            Assert.Equal(2, ConfigurationFileManager.ListArchives(true).Count());
            Assert.Throws<KeyNotFoundException>(() => ConfigurationFileManager.GetArchiveInfo(9));
        }

        [Fact]
        public void SettingsAreReadAndDecrypted()
        {
            Assert.Equal("ldap-pw", ConfigurationFileManager.LdapPassword);
            // The configured locale comes back in lower case.
            Assert.Equal("de-at", ConfigurationFileManager.LocaleDefinition);
        }

        [Fact]
        public void FileAssociationsAddPdfAndEformToTheConfiguredOnes()
        {
            FileAssociations associations = ConfigurationFileManager.FileAssociations;
            // Find accepts an extension with or without the leading dot and in either letter case.
            Assert.True(associations.Find(".TIF").UseGdiPlus);
            Assert.False(associations.Find("txt").Download); // "False" counts as false, in any letter case
            // pdf and eform are found whether or not the configuration lists them.
            Assert.True(associations.Find(".pdf").UseNorneniaViewer);
            Assert.NotNull(associations.Find("eform"));
            // Only tif is listed as a GDI+ extension, in lower case and without the dot.
            Assert.Equal("tif", associations.NorneniaDVGdiPlusExtensions);
        }

        [Fact]
        public void UnknownEncodingFailsTheFileAssociationSection()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<FileAssociations><FileAssoc extension='txt' encoding='no-such-encoding' /></FileAssociations>");
            // Create throws ArgumentException for an encoding name it cannot resolve; the parent
            // and context arguments are null.
            Assert.Throws<ArgumentException>(() => new FileAssocSectionHandler().Create(null, null, doc.DocumentElement));
        }

        [Fact]
        public void ScriptLinesAreSplitAndPlaceholdersReplaced()
        {
            // The lone ";" line separates the two statements. SCHEMA_PREFIX becomes "au",
            // ARCHIVEUNIT_PREFIX becomes "DOCUMENTS", TIENANT_PREFIX becomes the configured schema
            // "dbo" and TENANTID_PREFIX becomes 7.
            string[] statements = ScriptStatements("DOCUMENTS",
                "CREATE TABLE " + NorneniaDBConstants.SCHEMA_PREFIX + "." + NorneniaDBConstants.ARCHIVEUNIT_PREFIX + "DOCS (ID INT)",
                ";",
                "INSERT INTO " + NorneniaDBConstants.TIENANT_PREFIX + ".T VALUES (" + NorneniaDBConstants.TENANTID_PREFIX + ")");
            Assert.Equal(new[] { "CREATE TABLE au.DOCUMENTSDOCS (ID INT)", "INSERT INTO dbo.T VALUES (7)" }, statements);
        }

        [Fact]
        public void ACoreArchiveUnitGetsTheDefaultArchiveUnitPrefix()
        {
            // For archive unit "GLOBAL", the prefix becomes PAMAU_ instead of the unit name.
            string[] statements = ScriptStatements("GLOBAL",
                "CREATE TABLE " + NorneniaDBConstants.SCHEMA_PREFIX + "." + NorneniaDBConstants.ARCHIVEUNIT_PREFIX + "DOCS (ID INT)");
            Assert.Equal("CREATE TABLE au.PAMAU_DOCS (ID INT)", Assert.Single(statements));
        }

        // The statements of a script file holding scriptLines, read for tenant 7, schema "au" and the given archive unit.
        private static string[] ScriptStatements(string archiveUnit, params string[] scriptLines)
        {
            // A random six-character suffix keeps repeated or parallel runs from sharing one file.
            string file = Path.Combine(Path.GetTempPath(), "ins-20240101-01_t" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".sql");
            File.WriteAllText(file, string.Join(Environment.NewLine, scriptLines));
            try
            {
                // Only each line's Statement text is kept for the comparison.
                return new ConfigurationDBScript(new FileInfo(file)).GetLines(7, "au", null, archiveUnit).Select(l => l.Statement).ToArray();
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
