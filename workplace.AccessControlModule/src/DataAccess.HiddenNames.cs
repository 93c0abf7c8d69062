/*
 * Gives DataAccess a nested static class of string properties whose getters all throw
 * NotSupportedException instead of returning a value. Any read that takes a name from one of these
 * properties stops with that exception at the first property it touches. Every getter sends its
 * own name to one shared helper, Get, so the message says exactly which property was read.
 */
using System;

namespace workplace.AccessControlModule
{
    public partial class DataAccess
    {
        /// <summary>
        /// Column and parameter names that the ACL reads (GetAllAcls, GetAcl, ReadAcls, GetObjectTypeIDByDesc)
        /// use (ACL id, name, description, type ...). Their values are hidden and not part of the project:
        /// every member fails with a clear exception, so those reads stop there.
        /// </summary>
        internal static class c06d203d4fe47c029e09a55f7189167f6
        {
            /// <summary>
            /// Starts every exception message raised here, so all failures from this class share
            /// one recognisable opening.
            /// </summary>
            public const string NotAvailableMessage = "hidden string table not available";

            /// <summary>
            /// Never returns normally. Its string return type only lets each getter be written as
            /// "return Get(...)", which compiles because a throw ends the method.
            /// </summary>
            private static string Get(string name)
            {
                // The message is the prefix, then the class name and the property name in
                // brackets. For example, Get("c0b6ed899c19bcd7a7c9a0802f7b5297a") gives "hidden
                // string table not available
                // (DataAccess.c06d203d4fe47c029e09a55f7189167f6.c0b6ed899c19bcd7a7c9a0802f7b5297a)".
                throw new NotSupportedException(NotAvailableMessage + " (DataAccess.c06d203d4fe47c029e09a55f7189167f6." + name + ")");
            }

            /// <summary>
            /// Each getter passes its own name as the literal, so the exception points at the
            /// member actually read. A new member should follow the same pattern; a mistyped
            /// literal would name the wrong property in the message.
            /// </summary>
            public static string c0b6ed899c19bcd7a7c9a0802f7b5297a { get { return Get("c0b6ed899c19bcd7a7c9a0802f7b5297a"); } }
            public static string c10da41a5b6029fccd8280bdef4d5cbfa { get { return Get("c10da41a5b6029fccd8280bdef4d5cbfa"); } }
            public static string c16377c3b0fba74a7098fc11696315112 { get { return Get("c16377c3b0fba74a7098fc11696315112"); } }
            public static string c3069ef746cf6acffd057ed74f831c885 { get { return Get("c3069ef746cf6acffd057ed74f831c885"); } }
            public static string c32ef163c2212a7188f8ac1957e4f13c1 { get { return Get("c32ef163c2212a7188f8ac1957e4f13c1"); } }
            public static string c3ee7cffa5461e43c19f94ec5d59b9609 { get { return Get("c3ee7cffa5461e43c19f94ec5d59b9609"); } }
            public static string c4038431637f4242d49215653a77e2d89 { get { return Get("c4038431637f4242d49215653a77e2d89"); } }
            public static string c5a14d644a23dcbf977e02cad7d4cb61f { get { return Get("c5a14d644a23dcbf977e02cad7d4cb61f"); } }
            public static string c6245c57e343f23307dee17ffb34178f5 { get { return Get("c6245c57e343f23307dee17ffb34178f5"); } }
            public static string c79ab03df286d2064b02707e11ef094c0 { get { return Get("c79ab03df286d2064b02707e11ef094c0"); } }
            public static string c7d0ed249c639e3438ac25c6a11804545 { get { return Get("c7d0ed249c639e3438ac25c6a11804545"); } }
            public static string c81407fcf79b73e1165fe929f7596c9af { get { return Get("c81407fcf79b73e1165fe929f7596c9af"); } }
            public static string c81acc84660c225ccdd7a779ab1cf64e9 { get { return Get("c81acc84660c225ccdd7a779ab1cf64e9"); } }
            public static string c85e3aba5ad927832a04a1798f931bc4e { get { return Get("c85e3aba5ad927832a04a1798f931bc4e"); } }
            public static string c8f4bb4cf76b8f49cc7bfbb8d99650572 { get { return Get("c8f4bb4cf76b8f49cc7bfbb8d99650572"); } }
            public static string c924b4eb6fe2646266e7f95f37a0b8ef9 { get { return Get("c924b4eb6fe2646266e7f95f37a0b8ef9"); } }
            public static string ca3e884cf8c25dbe3022f23b9afb69fcc { get { return Get("ca3e884cf8c25dbe3022f23b9afb69fcc"); } }
            public static string ca3eac109c9e9f7882cc110fdc753ccaa { get { return Get("ca3eac109c9e9f7882cc110fdc753ccaa"); } }
            public static string cb32e640b6aac7604f1015a7523af19c5 { get { return Get("cb32e640b6aac7604f1015a7523af19c5"); } }
            public static string cbff30c66b2f20ed025d7e4a437cd4b58 { get { return Get("cbff30c66b2f20ed025d7e4a437cd4b58"); } }
            public static string cc1e600f825a3826a09f7ddf888971384 { get { return Get("cc1e600f825a3826a09f7ddf888971384"); } }
            public static string cc43829be3a710ec2da7034ea03d7763d { get { return Get("cc43829be3a710ec2da7034ea03d7763d"); } }
            public static string cc471d9831c3af732b880ce8b334d9ea7 { get { return Get("cc471d9831c3af732b880ce8b334d9ea7"); } }
            public static string ce3ff2e75862a3ccaf4385a9b177f3c6c { get { return Get("ce3ff2e75862a3ccaf4385a9b177f3c6c"); } }
            /// <summary>
            /// The last getter acts like all the others. Having no cached or default value, it
            /// throws again on every access, not just the first.
            /// </summary>
            public static string cf46fbef4c789941b27c0a24b4be144af { get { return Get("cf46fbef4c789941b27c0a24b4be144af"); } }
        }
    }
}
