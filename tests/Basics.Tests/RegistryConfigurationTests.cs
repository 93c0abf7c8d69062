/*
 * Checks the registry configuration provider against a key it creates under HKLM with a random
 * name and removes in finally, so the test needs write access to that hive. Values become
 * configuration keys under the given section name, and nested keys become subsections. The second
 * test checks that the source demands a prefix and that a missing value reads as null.
 */
using System;
using inPoint.Web.Common.Config.Registry;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using Xunit;

namespace Basics.Tests
{
    public class RegistryConfigurationTests
    {
        [Fact]
        public void ProviderReadsNestedKeysAsSections()
        {
            // The random suffix keeps repeated runs from reading each other's keys.
            string prefix = @"Software\BasicsTests" + Guid.NewGuid().ToString("N");
            using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            using (var key = root.CreateSubKey(prefix))
            {
                key.SetValue("Url", "http://127.0.0.1:5000");
                key.SetValue("Blank", " ");
                // The subkey name contains ":", the configuration path separator, and it is read
                // back as "Db__Main".
                using (var child = key.CreateSubKey("Db:Main"))
                    child.SetValue("Name", "archive");
            }
            try
            {
                var provider = new RegistryConfigurationProvider(prefix, "Core");
                string value;

                Assert.True(provider.TryGet("Core:Url", out value));
                Assert.Equal("http://127.0.0.1:5000", value);
                Assert.True(provider.TryGet("Core:Db__Main:Name", out value));
                Assert.Equal("archive", value);
                // A value of only whitespace is not exposed at all, so TryGet returns false.
                Assert.False(provider.TryGet("Core:Blank", out value));
            }
            finally
            {
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                    root.DeleteSubKeyTree(prefix);
            }
        }

        [Fact]
        public void SourceNeedsPrefixAndBuildsUnderMono()
        {
            var builder = new ConfigurationBuilder();
            // A null prefix fails with ArgumentNullException somewhere within AddRegistry or
            // Build.
            Assert.Throws<ArgumentNullException>(() => builder.AddRegistry(null).Build());
            // Program.CreateWebHostBuilder reads this prefix first; Mono supplies the registry.
            IConfigurationRoot config = new ConfigurationBuilder().AddRegistry32Bit(@"SOFTWARE\inPoint\Api.Core", "Api.Core").Build();
            // A key that does not exist reads as null rather than throwing.
            Assert.Null(config["Api.Core:none"]);
        }
    }
}
