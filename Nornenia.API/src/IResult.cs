/*
 * A result set given as a list of hierarchy items.
 */
using System.Collections.Generic;

namespace Nornenia.API
{
    public interface IResult
    {
        IList<IItem> Items { get; }
    }
}
