/*
 * Kinds of search result; Auto, the zero member, is the default.
 */
namespace Nornenia.Forms.Search
{
    public enum ResultType
    {
        Auto,
        Documents,
        Hierarchies
    }
}
