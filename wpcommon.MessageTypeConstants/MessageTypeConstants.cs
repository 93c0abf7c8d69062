namespace wpcommon
{
    /// <summary>
    /// Groups of message type constants of the workplace server, one nested class per area.
    /// SearchBoxModule imports every group with <c>using static</c>; no caller reads a
    /// constant yet, so the groups hold none.
    /// </summary>
    public static partial class MessageTypeConstants
    {
        public static partial class Administration { }
        public static partial class Archive { }
        public static partial class Attributes { }
        public static partial class Base { }
        public static partial class DataArchive { }
        public static partial class DMSAccessControl { }
        public static partial class EDMSAccessControl { }
        public static partial class File { }
        public static partial class Folder { }
        public static partial class LookupModule { }
        public static partial class PDF { }
        public static partial class Reporting { }
        public static partial class Search { }
        public static partial class Security { }
        public static partial class Workflow { }
        public static partial class Workspace { }
        public static partial class WPFramework { }
        public static partial class WPFrameworkCached { }
    }
}
