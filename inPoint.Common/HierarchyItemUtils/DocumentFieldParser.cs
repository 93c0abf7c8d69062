/*
 * Adapts FieldValueParser to document fields. The field's string form is the name that
 * FieldValueParser matches, and settings are looked up among the format's document field settings.
 */
using Nornenia.Unify.Common;

namespace inPoint.Common.HierarchyItemUtils
{
    /// <summary>Reads incoming values of document fields by the rules of <see cref="FieldValueParser"/>.</summary>
    public partial class DocumentFieldParser : IDocumentFieldParser
    {
        public FieldResult Parse(DocumentField field, string commonName, object value)
        {
            return FieldValueParser.Parse(field.ToString(), commonName, value);
        }

        public DocumentFieldViewSettings GetSettingsFromName(ElementFormat format, string name)
        {
            // A null format gives null rather than an exception.
            return format == null ? null : FieldValueParser.FindByName(format.DocumentFieldViewSettings, name);
        }
    }
}
