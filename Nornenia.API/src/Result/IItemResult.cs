/*
 * A result description that holds a single item row.
 */
namespace Nornenia.API.Result
{
    public interface IItemResult : IResultDescription
    {
        ItemRow Item { get; }        
    }
}
