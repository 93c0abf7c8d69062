/*
 * Adapts FieldValueParser to element fields. The field's string form is the name that
 * FieldValueParser matches, and settings are looked up among the format's element field settings.
 */
using Nornenia.Unify.Common;

namespace inPoint.Common.HierarchyItemUtils
{
    /// <summary>Reads incoming values of element fields by the rules of <see cref="FieldValueParser"/>.</summary>
    public partial class ElementFieldParser : IElementFieldParser
    {
        public FieldResult Parse(ElementField field, string commonName, object value)
        {
            return FieldValueParser.Parse(field.ToString(), commonName, value);
        }

        public ElementFieldViewSettings GetSettingsFromName(ElementFormat format, string name)
        {
            // A null format gives null rather than an exception.
            return format == null ? null : FieldValueParser.FindByName(format.ElementFieldViewSettings, name);
        }
    }
}
