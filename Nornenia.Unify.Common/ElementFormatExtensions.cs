namespace Nornenia.Unify.Common
{
    /// <summary>Null-safe look-ups of a format's field settings (DocTemplates Service: the document name's maximum length).</summary>
    public static partial class ElementFormatExtensions
    {
        /// <summary>The format's settings of <paramref name="field"/>; null when there is no format or it does not show the field.</summary>
        public static DocumentFieldViewSettings GetSetting(ElementFormat format, DocumentField field)
        {
            return format?.GetSetting(field);
        }

        /// <summary>The format's settings of <paramref name="field"/>; null when there is no format or it does not show the field.</summary>
        public static ElementFieldViewSettings GetSetting(ElementFormat format, ElementField field)
        {
            return format?.GetSetting(field);
        }
    }
}
