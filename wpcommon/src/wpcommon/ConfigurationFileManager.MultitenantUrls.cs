namespace wpcommon
{
    // Hierarchy ids in multi-tenant URLs (read by the Unify service).
    public partial class ConfigurationFileManager
    {
        private static IntConfigItem _multitenantHierarchyURLsUseType = new IntConfigItem("MultitenantHierarchyURLsUseType", 0);

        /// <summary>
        /// How a tenant's hierarchy ids appear in URLs outside tenant 1 (setting MultitenantHierarchyURLsUseType):
        /// 0 = hierarchy id + "10" + tenant number, otherwise hierarchy id + the tenant number in six digits.
        /// </summary>
        public static int MultitenantHierarchyURLsUseType
        {
            get { return _multitenantHierarchyURLsUseType.Value; }
        }
    }
}
