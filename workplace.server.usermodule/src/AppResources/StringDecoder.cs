using System;

namespace AppResources
{
    /// <summary>
    /// Reader of the resource names that <see cref="ResourceStrings"/> keeps hidden as numbers
    /// (<c>StringDecoder.DecodeString(5126)</c>). The table is not part of the project, so nothing
    /// is decoded: every call fails with a clear exception, and so does every text of
    /// <see cref="ResourceStrings"/> (AD sync audit and error texts, group and user audit texts).
    /// It stands in this namespace because a global namespace "ResourceStrings" would hide the
    /// class AppResources.ResourceStrings from the module's code.
    /// </summary>
    internal static class StringDecoder
    {
        public const string NotAvailableMessage = "hidden string table not available";

        public static string DecodeString(int id)
        {
            throw new NotSupportedException(NotAvailableMessage + " (AppResources.StringDecoder " + id + ")");
        }
    }
}
