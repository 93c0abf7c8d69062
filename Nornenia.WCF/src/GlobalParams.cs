using System;

namespace Nornenia.WCF
{
    /// <summary>
    /// Server-wide values the admin operations use: HomeDirectory is the scope of the internal ids
    /// of repositories created through the service (Utilities.GenerateInternalID(scope, name)).
    /// </summary>
    internal static partial class GlobalParams
    {
        /// <summary>The directory the server runs from.</summary>
        public static string HomeDirectory => AppDomain.CurrentDomain.BaseDirectory;
    }
}
