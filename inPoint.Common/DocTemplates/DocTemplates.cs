namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// Helpers of the old-style (plug-in file) templates, imported by
    /// <c>using static inPoint.Common.DocTemplates.DocTemplates;</c>. No caller that binds to this
    /// class uses a member yet (the calls <c>DocTemplates.Load</c>, <c>GetDocumentToUse</c>, ... in
    /// Nornenia.Unify.WCF.DocTemplates.Service resolve to the namespace Nornenia.Unify.WCF.DocTemplates).
    /// </summary>
    public static partial class DocTemplates
    {
    }
}
