using HierarchyCommon;

namespace Nornenia.WCF
{
    /// <summary>A repository field that holds files (attachments) of an archive unit, in a file format.</summary>
    public partial class FileField : AbstractRepositoryField
    {
        public short ArchiveID { get; set; }
        public short ArchiveUnitID { get; set; }
        public string Format { get; set; }

        public override FieldTypes Type => FieldTypes.File;
    }
}
