using Nornenia.Unify.Common;

namespace inPoint.Common.HierarchyItemUtils
{
    /// <summary>Reads incoming values (JSON patch) of the fields of a document.</summary>
    public interface IDocumentFieldParser
    {
        /// <summary>Converts <paramref name="value"/> to the type of <paramref name="field"/>.</summary>
        FieldResult Parse(DocumentField field, string commonName, object value);

        /// <summary>The document field settings of <paramref name="format"/> named <paramref name="name"/>, or null.</summary>
        DocumentFieldViewSettings GetSettingsFromName(ElementFormat format, string name);
    }
}
