namespace inPoint.Core.SDK.Plugins
{
    /// <summary>
    /// The MEF metadata view of an exported <see cref="IApiCustomPlugin"/> (filled from <see cref="ExportApiCustomPlugin"/>).
    /// </summary>
    public interface IApiCustomPluginMetadata : IPluginMetadata
    {
    }
}
