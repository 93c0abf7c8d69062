/*
 * Exposes only a Name string that describes a page converter.
 */
namespace Nornenia.Conversion.Service.Contract
{
    public interface IPageConverterMetadata
    {
        string Name { get; }
    }
}
