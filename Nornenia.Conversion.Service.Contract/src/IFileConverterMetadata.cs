/*
 * Exposes only a Name string that describes a file converter.
 */
namespace Nornenia.Conversion.Service.Contract
{
    public interface IFileConverterMetadata
    {
        string Name { get; }
    }
}
