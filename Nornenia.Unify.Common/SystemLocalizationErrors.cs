namespace Nornenia.Unify.Common
{
    /// <summary>Log and error texts of the Unify service ({0}.. are string.Format arguments).</summary>
    public static partial class SystemLocalizationErrors
    {
        public const string InternalElementFormatManager_SetElementFormatDownwardsFromFolderId_FormatterNotResolvedFromString =
            "Element format could not be set downwards: the item URI '{0}' could not be resolved.";
    }
}
