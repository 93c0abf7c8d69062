namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Names of localization areas (NorneniaWCF.LocalizationGetAll(area, language, allowDefault)).
    /// ELEMENT_FORMAT_TRANSLATION is the prefix of an element format's texts ("elementformat_&lt;formatId&gt;").
    /// </summary>
    public static partial class SystemLocalizationGroups
    {
        public const string MAIL = "mail";
        public const string ELEMENT_GROUP = "elementgroup";
        public const string ELEMENT_FORMAT_TRANSLATION = "elementformat";
    }
}
