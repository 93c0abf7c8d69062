/*
 * An item result row identified by its primary-key values, plus the name of its node column.
 */
using System.Collections.Generic;
using Nornenia.DB;

namespace Nornenia.API.Result
{
    public interface IItemRow : IRowDescription
    {
        List<NameValue> PrimaryKeys { get; }
        string NodeColumnName { get; }
    }
}
