/*
 * A result description for one document's content that adds its EID, version and check-out status
 * to the grid description.
 */
using System;
using Nornenia.Archive;

namespace Nornenia.API.Result
{
    public interface IDocContentResult : IResultDescription, IResultGridDescription
    {
        string Eid { get; }
        int Version { get; }
        CheckOutStatus CheckOutStatus { get; }
    }
}
