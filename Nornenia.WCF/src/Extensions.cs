/*
 * Clone returns the very sequence it was given and copies no elements.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
#pragma warning disable CS1591 // Fehlende XML-Kommentare für öffentlich sichtbaren Typ oder Element

namespace Nornenia.WCF
{
    public static partial class Extensions
    {
        public static IEnumerable<T> Clone<T>(this IEnumerable<T> param)
        {
            return param;
        }
    }
}
