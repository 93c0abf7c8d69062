/*
 * An item location: module, parent URI, URL forms (full, short, encoded, root) and hierarchy path.
 */
namespace Nornenia.API
{
    public interface IUri
    {
        string Module { get; }

        IUri Parent { get; }

        string Url { get; }

        string ShortUrl { get; }

        string EncodedUrl { get; }

        string RootUrl { get; }

        string HierarchyPath { get; }
    }
}
