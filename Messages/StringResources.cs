using System;

namespace Messages
{
    /// <summary>
    /// Reader of the strings that the code keeps hidden as numbers (<c>Messages.StringResources.GetString(38759)</c>).
    /// The table is not part of the project, so nothing is decoded: every call fails with a clear exception.
    /// </summary>
    public static partial class StringResources
    {
        public const string NotAvailableMessage = "hidden string table not available";

        public static string GetString(int id)
        {
            throw new NotSupportedException(NotAvailableMessage + " (Messages.StringResources " + id + ")");
        }
    }
}
