using Nornenia.Unify.Common;

namespace inPoint.Common.HierarchyItemUtils
{
    /// <summary>Reads incoming values (JSON patch) of the fields of a hierarchy element.</summary>
    public interface IElementFieldParser
    {
        /// <summary>Converts <paramref name="value"/> to the type of <paramref name="field"/>.</summary>
        FieldResult Parse(ElementField field, string commonName, object value);

        /// <summary>The element field settings of <paramref name="format"/> named <paramref name="name"/>, or null.</summary>
        ElementFieldViewSettings GetSettingsFromName(ElementFormat format, string name);
    }
}
