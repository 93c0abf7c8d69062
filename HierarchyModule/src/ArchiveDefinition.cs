namespace HierarchyModule
{
    /// <summary>
    /// Names the module uses for archived master items: the ACL field of the item and the base name
    /// (after the module's namespace) of the resources with the audit texts.
    /// </summary>
    internal static partial class ArchiveDefinition
    {
        /// <summary>Resource base name after the namespace: HierarchyModule.localisation.HierarchyModule.</summary>
        internal const string ResourceStringArchiveFileName = ".localisation.HierarchyModule";

        internal static partial class DocumentFieldID
        {
            /// <summary>The ACL column of a master item (as ACL_ID of the repository fields and desktop links).</summary>
            internal const string AclID = "ACL_ID";
        }
    }
}
