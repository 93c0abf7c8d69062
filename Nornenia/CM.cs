using System;

namespace Nornenia
{
    /// <summary>
    /// Hidden-string helper: <c>CM.LD.M(n)</c> reads message n of a string table that the product
    /// ships hidden. That table is not available here, so every read fails with a clear exception.
    /// </summary>
    public static partial class CM
    {
        public static partial class LD
        {
            public static string M(int id)
            {
                throw new NotSupportedException("hidden string table not available (CM.LD.M(" + id + "))");
            }
        }
    }
}
