using System;

namespace XString
{
    // The hidden-string table that LocalizationUtilityDB reads its texts from
    // (XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(n)).
    // The table is not part of this project, so nothing is decoded.
    public static partial class c
    {
        public static partial class cc02e798c2cf747f9e8ae3f0ddd97c165
        {
            /// <summary>
            /// Always throws NotSupportedException: the hidden string table is not available.
            /// </summary>
            public static string c11e01104d8d497ed4b6ddd18faa20042(int id)
            {
                throw new NotSupportedException("hidden string table not available (XString string " + id + ")");
            }
        }
    }
}
