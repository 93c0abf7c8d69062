/*
 * A named result-column value with flags for change and presence.
 */
namespace Nornenia.API.Result
{
    public interface IColumnValue
    {
        bool Changed { get; }
        bool HasValue { get; }
        string Name { get; }
        object Value { get; set; }
    }
}
