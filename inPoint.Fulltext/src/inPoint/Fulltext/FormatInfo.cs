using System;
using System.Collections.Generic;

namespace inPoint.Fulltext
{
    /// <summary>
    /// A folder format as the indexer needs it: the fields of folders (element) and of documents,
    /// and the tree visibility group it gives its subfolders.
    /// </summary>
    public partial class FormatInfo
    {
        public int Id { get; set; }
        public DateTime Modified { get; set; }
        public int? TreeFolderVisibility { get; set; }
        public List<FieldSetting> ElementFieldSetting { get; set; } = new List<FieldSetting>();
        public List<FieldSetting> DocumentFieldSetting { get; set; } = new List<FieldSetting>();
    }
}
