/*
 * Registers a registry configuration source on a builder, in three forms that differ only in the
 * registry view they request. Each method stores the prefix and optional section name on a new
 * source and returns the same builder so calls can be chained. The registry is not read until the
 * configuration is built.
 */
using Microsoft.Extensions.Configuration;

namespace inPoint.Web.Common.Config.Registry
{
    public static class RegistryConfigurationBuilderExtensions
    {
        public static IConfigurationBuilder AddRegistry(this IConfigurationBuilder configurationBuilder, string prefix, string sectionName = null)
        {
            configurationBuilder.Add(new RegistryConfigurationSource {
                Prefix = prefix,
                SectionName = sectionName,
            });
            return configurationBuilder;
        }

        /// <summary>
        /// Forces the 32-bit registry view whatever the bitness of the process.
        /// </summary>
        public static IConfigurationBuilder AddRegistry32Bit(this IConfigurationBuilder configurationBuilder, string prefix, string sectionName = null)
        {
            configurationBuilder.Add(new RegistryConfigurationSource {
                Prefix = prefix,
                SectionName = sectionName,
                RegView = RegistryConfigurationView.Registry32,
            });
            return configurationBuilder;
        }

        public static IConfigurationBuilder AddRegistry64Bit(this IConfigurationBuilder configurationBuilder, string prefix, string sectionName = null)
        {
            configurationBuilder.Add(new RegistryConfigurationSource {
                Prefix = prefix,
                SectionName = sectionName,
                RegView = RegistryConfigurationView.Registry64,
            });
            return configurationBuilder;
        }
    }
}
