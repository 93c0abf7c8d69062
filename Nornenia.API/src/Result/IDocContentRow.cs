/*
 * A result row for a document content, tied to its document by EID.
 */
using Nornenia.Archive;

namespace Nornenia.API.Result
{
    public interface IDocContentRow : IRowDescription, IContent
    {
        string Eid { get; }
    }
}
