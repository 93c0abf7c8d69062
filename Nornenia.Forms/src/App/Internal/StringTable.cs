using System;

namespace App.Internal
{
    /// <summary>
    /// Reader of the forms' strings that the code keeps hidden behind numbers. The table is not
    /// part of the project, so nothing is decoded: every call fails with a clear exception.
    /// </summary>
    internal static class StringTable
    {
        public static string GetString(int id)
        {
            throw new NotSupportedException("hidden string table not available (string " + id + ")");
        }
    }
}
