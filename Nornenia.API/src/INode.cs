/*
 * A graph node, known only by its name; edges refer to nodes.
 */
namespace Nornenia.API
{
    public interface INode
    {
        string Name { get; }
    }
}
