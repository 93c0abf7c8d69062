namespace Nornenia.Security
{
    /// <summary>
    /// Right synonyms shared by all object types (EditableRights.RightSynonym), used by the
    /// derived ACL classes to build their common rights.
    /// </summary>
    public partial class ObjectACL
    {
        protected const string CommonCreateRight = "create";
        protected const string CommonReadRight = "read";
        protected const string CommonModifyRight = "modify";
        protected const string CommonDeleteRight = "delete";
    }
}
