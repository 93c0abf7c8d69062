/*
 * Full-text settings of a column: whether its text is tokenized and whether global search excludes
 * it.
 */
namespace Nornenia.API.Result
{
    public interface IFulltextColumn
    {
        bool Tokenize { get; }
        bool ExcludeGlobalSearch { get; }
    }
}
