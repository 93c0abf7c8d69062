using System;

namespace HierarchyModule
{
    /// <summary>
    /// The module's hidden resource strings (names msg_tpb_NNNNN: the stored procedure and parameter names
    /// of the fulltext request in CreateDocumentFulltextRequest). The resource table is not part of the
    /// project, so nothing is decoded: every read fails with a clear exception.
    /// </summary>
    internal static partial class Resources
    {
        private static string Hidden(string name)
        {
            throw new NotSupportedException("hidden string table not available (HierarchyModule.Resources." + name + ")");
        }

        internal static string msg_tpb_24388 { get { return Hidden(nameof(msg_tpb_24388)); } }
        internal static string msg_tpb_24389 { get { return Hidden(nameof(msg_tpb_24389)); } }
        internal static string msg_tpb_24390 { get { return Hidden(nameof(msg_tpb_24390)); } }
        internal static string msg_tpb_24391 { get { return Hidden(nameof(msg_tpb_24391)); } }
        internal static string msg_tpb_24392 { get { return Hidden(nameof(msg_tpb_24392)); } }
        internal static string msg_tpb_24393 { get { return Hidden(nameof(msg_tpb_24393)); } }
        internal static string msg_tpb_24394 { get { return Hidden(nameof(msg_tpb_24394)); } }
    }
}
