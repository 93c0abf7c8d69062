/*
 * Describes plugin export metadata. When a value is missing, Description defaults to null and
 * Singleton to false.
 */
using System.ComponentModel;

namespace inPoint.Core.SDK.Plugins
{
    public interface IPluginMetadata
    {
        string Name { get; }

        [DefaultValue((string)null)]
        string Description { get; }

        [DefaultValue(false)]
        bool Singleton { get; }
    }
}
