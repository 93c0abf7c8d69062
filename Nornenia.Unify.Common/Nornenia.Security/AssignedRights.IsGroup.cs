namespace Nornenia.Security
{
    // Read by UnifyWcf.EnumerateAssignedRights.
    public partial class AssignedRights
    {
        /// <summary>True for an entry of a group (a group id and no user id).</summary>
        public bool IsGroup
        {
            get { return GroupId > 0 && UserId == 0; }
        }
    }
}
