/*
 * A named link that joins a FromNode to a ToNode in a graph.
 */
namespace Nornenia.API
{
    public interface IEdge
    {
        string Name { get; }
        INode FromNode { get; }
        INode ToNode { get; }
    }
}
