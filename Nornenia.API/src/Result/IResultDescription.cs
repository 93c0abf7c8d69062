/*
 * Context shared by the result types built on it: repository id and name, level, hierarchy and the
 * column layout.
 */
using System.Collections.Generic;
using Nornenia.DB;

namespace Nornenia.API.Result
{
    public interface IResultDescription
    {
        int RepositoryId { get; }        
        string RepositoryName { get; }
        int LevelId { get; }
        int HierarchyId { get; }

        List<ColumnInfo> ColumnInfos { get; }
    }
}
