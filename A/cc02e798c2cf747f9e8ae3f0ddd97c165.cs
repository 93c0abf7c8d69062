using System;

namespace A
{
    /// <summary>
    /// Reader of hidden strings used as <c>A.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(n)</c>
    /// (e.g. the property-changed names of the fulltext search proxy types of the search box module).
    /// The table is not part of the project, so nothing is decoded: every call fails with a clear exception.
    /// </summary>
    public static partial class cc02e798c2cf747f9e8ae3f0ddd97c165
    {
        public static string c11e01104d8d497ed4b6ddd18faa20042(int id)
        {
            throw new NotSupportedException("hidden string table not available (A.cc02e798c2cf747f9e8ae3f0ddd97c165 " + id + ")");
        }
    }
}
