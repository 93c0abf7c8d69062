namespace HierarchyCommon
{
    public partial class Repository
    {
        /// <summary>Same as archiveID (the spelling NorneniaWCF uses).</summary>
        public short archiveId => archiveID;

        /// <summary>Same as archiveUnitID (the spelling NorneniaWCF uses).</summary>
        public int archiveUnitId => archiveUnitID;
    }
}
