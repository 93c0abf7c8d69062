using System;

namespace inPoint.Fulltext
{
    /// <summary>The users and groups that may read an item, from one ACL.</summary>
    public partial class AllowedList
    {
        public int AclId { get; set; }
        public int[] Users { get; set; }
        public int[] Groups { get; set; }
        public DateTime LastModified { get; set; }

        public override string ToString()
        {
            return $"AllowedList: AclId={AclId}, Users=[{string.Join(",", Users ?? new int[0])}], Groups=[{string.Join(",", Groups ?? new int[0])}]";
        }
    }
}
