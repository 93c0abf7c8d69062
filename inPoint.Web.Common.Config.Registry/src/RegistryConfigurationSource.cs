using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Configuration;

namespace inPoint.Web.Common.Config.Registry
{
    public class RegistryConfigurationSource : IConfigurationSource
    {
        public string Prefix { get; set; }
        public string SectionName { get; set; }
        public RegistryConfigurationView RegView { get; set; }

        public IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            if (Prefix == null)
            {
                throw new ArgumentNullException(nameof(Prefix));
            }

            // Checked here, after the prefix check, so other operating systems fail when the
            // configuration is built rather than when the source is added. Mono supplies a registry
            // of its own on every system.
            if (!isWindows())
            {
                throw new ArgumentException("RegistryConfiguration can only be used under Windows!");
            }

            return new RegistryConfigurationProvider(Prefix, SectionName, RegView);
        }
        private static bool isWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || Type.GetType("Mono.Runtime") != null;
        }
    }
}
