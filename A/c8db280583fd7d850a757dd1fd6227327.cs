using System;

namespace A
{
    /// <summary>
    /// Reader of the strings that the code keeps hidden as numbers
    /// (<c>A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1223)</c>).
    /// The table is not part of the project, so nothing is decoded: every call fails with a clear exception.
    /// </summary>
    public static partial class c8db280583fd7d850a757dd1fd6227327
    {
        public const string NotAvailableMessage = "hidden string table not available";

        public static string c228c8763204645ab222869cbc4cd9275(int id)
        {
            throw new NotSupportedException(NotAvailableMessage + " (A.c8db280583fd7d850a757dd1fd6227327 " + id + ")");
        }
    }
}
