using System;

namespace workplace.AccessControlCommon
{
    /// <summary>
    /// Column names of the object/class lookup that the access control module's DataAccess reads under generated names.
    /// Their values are hidden and not part of the project: every member fails with a clear exception.
    /// </summary>
    public static partial class c573364c4b7b8f91a66750110bff8f027
    {
        public const string NotAvailableMessage = "hidden string table not available";

        private static string Get(string name)
        {
            throw new NotSupportedException(NotAvailableMessage + " (workplace.AccessControlCommon.c573364c4b7b8f91a66750110bff8f027." + name + ")");
        }

        public static string c03903db04a34bd26694b203d129464b6 { get { return Get("c03903db04a34bd26694b203d129464b6"); } }
        public static string c3763d73077576fa7416a5b4a38fc9b71 { get { return Get("c3763d73077576fa7416a5b4a38fc9b71"); } }
        public static string c932e1c8185b8124b216c7b0e950ca20e { get { return Get("c932e1c8185b8124b216c7b0e950ca20e"); } }
        public static string c95c28ed867fa45c544b4875637f2a063 { get { return Get("c95c28ed867fa45c544b4875637f2a063"); } }
        public static string cf76504155aba53617cf247b1f104c06d { get { return Get("cf76504155aba53617cf247b1f104c06d"); } }
    }
}
