/*
 * Tests how a configuration database script is parsed from its file name: a prefix, a date-like
 * number, an optional sub-number and a name suffix. It also tests how the script's content is
 * split into statements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using wpcommon;
using Xunit;

namespace wpcommon.Tests
{
    public class ConfigurationDBScriptTests
    {
        private static ConfigurationDBScript Script(string name)
        {
            // Only the file name is parsed at construction, so the file does not need to exist.
            return new ConfigurationDBScript(new FileInfo(Path.Combine(Path.GetTempPath(), name)));
        }

        [Fact]
        public void FileNameGivesNumberSubNumberAndNameAndSortsByThem()
        {
            ConfigurationDBScript users = Script("ins-20200101-02_users.sql");
            Assert.Equal(20200101, users.Number);
            Assert.Equal(2, users.SubNumber);
            Assert.Equal("_users", users.Name);

            // Sorting uses the number, then the sub-number, and ignores the prefix and its case.
            // So 20191231-05 comes before 20200101-01, which comes before 20200101-02.
            var list = new List<ConfigurationDBScript> { users, Script("EXE-20191231-05.sql"), Script("del-20200101-01.sql") };
            list.Sort();
            Assert.Equal(new[] { "EXE-20191231-05.sql", "del-20200101-01.sql", "ins-20200101-02_users.sql" }, list.ConvertAll(s => s.Id));
        }

        [Fact]
        public void FileNameWithoutSubNumberGetsZeroAndOtherNamesAreRejected()
        {
            Assert.Equal(0, Script("ins-20200101.sql").SubNumber);
            // A name that lacks the prefix-number pattern makes the constructor throw
            // FormatException.
            Assert.Throws<FormatException>(() => Script("readme.sql"));
        }

        [Fact]
        public void ScriptWithWindowsLineEndingsIsSplitIntoStatements()
        {
            // A random suffix keeps repeated or parallel runs from using the same file.
            string file = Path.Combine(Path.GetTempPath(), "ins-20240102-01_crlf" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".sql");
            // A semicolon on its own line separates the statements, and the CRLF endings must not
            // leave a carriage return in either statement.
            File.WriteAllText(file, "SELECT 1\r\n;\r\nSELECT 2");
            try
            {
                List<ConfigurationDBScriptLine> lines = new ConfigurationDBScript(new FileInfo(file)).GetLines();
                Assert.Equal(new[] { "SELECT 1", "SELECT 2" }, lines.Select(l => l.Statement).ToArray());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
