namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    /// <summary>
    /// Both members return a file path; neither contract shows what signals a miss.
    /// </summary>
    public interface IITemplateFetcherBackend
    {
        /// <summary> return the file path if found </summary>
        string createTempFile(string fileNameWithExtension);
        /// <summary> return the file path if found </summary>
        string findPluginFile(string pluginVersion, int tenantId, string relativeFilePath);
    }
}
