using System;

namespace Nornenia
{
    /// <summary>
    /// Reader of strings that the code keeps hidden as numbers (<c>ObfuscatedStrings.Get(1805)</c> in
    /// Nornenia.WCF). The table is not part of the project, so nothing is decoded: every call fails
    /// with a clear exception.
    /// </summary>
    public static partial class ObfuscatedStrings
    {
        public const string NotAvailableMessage = "hidden string table not available";

        public static string Get(int id)
        {
            throw new NotSupportedException(NotAvailableMessage + " (ObfuscatedStrings " + id + ")");
        }
    }
}
