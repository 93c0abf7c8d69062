using System;

namespace ResourceStrings
{
    /// <summary>
    /// Reader of the strings that the code keeps hidden as numbers (<c>ResourceStrings.StringResources.GetString(62745)</c>).
    /// The table is not part of the project, so nothing is decoded: every call fails with a clear exception.
    /// </summary>
    public static partial class StringResources
    {
        public static string GetString(int id)
        {
            throw new NotSupportedException(HiddenStrings.NotAvailableMessage + " (ResourceStrings.StringResources " + id + ")");
        }
    }
}
