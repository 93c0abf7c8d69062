/*
 * Splits names into base name and extension, and builds names from a base, an optional counter, an
 * extension and a maximum length.
 */
namespace Nornenia.API
{
    public interface INameBuilder
    {
        string GetExtension(bool isDocument, string name);
        string GetFileNameWithoutExtension(string nameWithExtension, string extension);

        string BuildName(string baseName, int? counter = null, string ext = null, int maxLength = int.MaxValue);
    }
}
