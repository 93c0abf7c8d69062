using System;
using System.Collections.Generic;
using System.IO;
using wpcommon;
using Xunit;

namespace wpcommon.Tests
{
    public class ConfigurationDBScriptTests
    {
        private static ConfigurationDBScript Script(string name)
        {
            return new ConfigurationDBScript(new FileInfo(Path.Combine(Path.GetTempPath(), name)));
        }

        [Fact]
        public void FileNameGivesNumberSubNumberAndNameAndSortsByThem()
        {
            ConfigurationDBScript users = Script("ins-20200101-02_users.sql");
            Assert.Equal(20200101, users.Number);
            Assert.Equal(2, users.SubNumber);
            Assert.Equal("_users", users.Name);

            var list = new List<ConfigurationDBScript> { users, Script("EXE-20191231-05.sql"), Script("del-20200101-01.sql") };
            list.Sort();
            Assert.Equal(new[] { "EXE-20191231-05.sql", "del-20200101-01.sql", "ins-20200101-02_users.sql" }, list.ConvertAll(s => s.Id));
        }

        [Fact]
        public void FileNameWithoutSubNumberIsRejected()
        {
            Assert.Throws<FormatException>(() => Script("ins-20200101.sql"));
            Assert.Throws<FormatException>(() => Script("readme.sql"));
        }
    }
}
