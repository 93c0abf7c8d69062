using System;
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace inPoint.Core.SDK.Plugins
{
    /// <summary>
    /// Represents a metadata annotation to mark classes that are exported as IApiCustomPlugin
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    [MetadataAttribute]
    public class ExportApiCustomPlugin : ExportAttribute, IApiCustomPluginMetadata, IPluginMetadata
    {
        ///<summary>Indicates the plugin name and metadata to uniquely identify the export.</summary>
        public ExportApiCustomPlugin(string name, string description = null, bool singleton = false)
            : base(typeof(IApiCustomPlugin))
        {
            // A blank name is rejected because the name is what uniquely identifies the export.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Export requires a name", "name");

            Name = name;
            Description = description;
            Singleton = singleton;
        }

        ///<summary>Gets the unique identifier of export for the plugin.</summary>
        public string Name { get; private set; }

        ///<summary>Gets the description of export for the plugin.</summary>
        public string Description { get; private set; }

        /// <summary>
        /// Exposed as export metadata; IPluginMetadata defaults it to false when absent.
        /// </summary>
        public bool Singleton { get; private set; }
    }

}
