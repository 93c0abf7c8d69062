namespace HierarchyCommon
{
    public partial class Repository
    {
        /// <summary>Same as archiveID (the spelling of part 022).</summary>
        public short archiveId => archiveID;

        /// <summary>Same as archiveUnitID (the spelling of part 022).</summary>
        public int archiveUnitId => archiveUnitID;
    }
}
