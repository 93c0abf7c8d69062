using System;

namespace ResourceStrings
{
    /// <summary>
    /// Reader of the strings that the code keeps hidden as numbers (<c>ResourceStrings.StringDecoder.ReadString(8017)</c>).
    /// The table is not part of the project, so nothing is decoded: every call fails with a clear exception.
    /// </summary>
    public static partial class StringDecoder
    {
        public static string ReadString(int id)
        {
            throw new NotSupportedException(HiddenStrings.NotAvailableMessage + " (ResourceStrings.StringDecoder " + id + ")");
        }

        public static string DecodeString(int id)
        {
            throw new NotSupportedException(HiddenStrings.NotAvailableMessage + " (ResourceStrings.StringDecoder " + id + ")");
        }
    }
}
