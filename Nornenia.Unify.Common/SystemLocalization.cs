namespace Nornenia.Unify.Common
{
    /// <summary>
    /// The built-in localizations of the Unify service. Each nested enum lists the texts of one
    /// localization area; a member's value is the localization id within that area
    /// (callers read it with <c>(int)member</c> from NorneniaWCF.LocalizationGetAll(area, ...)).
    /// </summary>
    public static partial class SystemLocalization
    {
    }
}
