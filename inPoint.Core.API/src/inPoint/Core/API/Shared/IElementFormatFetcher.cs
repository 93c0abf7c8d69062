/*
 * Declares lookup of an element format by numeric id or by item URI.
 */
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Shared
{
    public interface IElementFormatFetcher
    {
        ElementFormat GetElementFormat(int formatId);
        ElementFormat GetElementFormatByItemUri(string itemUri);
    }
}
