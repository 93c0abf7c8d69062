/*
 * The shared part of each result row: item URIs, text URI, ACL id and whether it is explicit, and
 * column values by name.
 */
using System.Collections.Generic;

namespace Nornenia.API.Result
{
    public interface IRowDescription
    {
        List<string> ItemUris { get; }
        string TextUri { get; }
        int AclId { get; }
        bool ExplicitAcl { get; }
        Dictionary<string, ColumnValue> Properties { get; }
    }
}
