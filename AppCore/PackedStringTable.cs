using System;

namespace AppCore
{
    /// <summary>
    /// Reader of the strings that the code keeps hidden as numbers (<c>PackedStringTable.ReadString(43176)</c>).
    /// The table is not part of the project, so nothing is decoded: every call fails with a clear exception.
    /// </summary>
    public static partial class PackedStringTable
    {
        public const string NotAvailableMessage = "hidden string table not available";

        public static string ReadString(int id)
        {
            throw new NotSupportedException(NotAvailableMessage + " (PackedStringTable " + id + ")");
        }
    }
}
