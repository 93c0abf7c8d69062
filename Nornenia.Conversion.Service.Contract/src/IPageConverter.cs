/*
 * Declares a converter that renders one page of the given content into a PageConversionResult,
 * with text and annotation options.
 */
using System.Collections.Generic;

namespace Nornenia.Conversion.Service.Contract
{
    public interface IPageConverter
    {
        Dictionary<string, List<string>> SupportedConversions { get; }
        PageConversionResult ConvertPage(string from, int page, byte[] content,
            byte[] annotations, bool includeTextInfo, bool burnAnnotations, string[] highlightText);
    }
}
