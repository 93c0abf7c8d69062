namespace Nornenia.Security
{
    // Added for the callers in part 014 (UnifyWcf.29.cs EnumerateAssignedRights; helper unify4).
    public partial class AssignedRights
    {
        /// <summary>True for an entry of a group (a group id and no user id).</summary>
        public bool IsGroup
        {
            get { return GroupId > 0 && UserId == 0; }
        }
    }
}
