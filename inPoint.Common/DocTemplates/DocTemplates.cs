namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// Helpers of the old-style (plug-in file) templates, imported by
    /// <c>using static inPoint.Common.DocTemplates.DocTemplates;</c>. The members are in
    /// DocTemplates.PluginFiles.cs; the Unify service's Service and TemplateFetcher reach them through an alias
    /// inside their namespace block (there <c>DocTemplates</c> alone names the namespace
    /// Nornenia.Unify.WCF.DocTemplates).
    /// </summary>
    public static partial class DocTemplates
    {
    }
}
