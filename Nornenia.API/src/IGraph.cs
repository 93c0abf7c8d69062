/*
 * A graph held as two separate lists, one of nodes and one of edges.
 */
using System.Collections.Generic;

namespace Nornenia.API
{
    public interface IGraph
    {
        List<INode> Nodes { get; }
        List<IEdge> Edges { get; }
    }
}
