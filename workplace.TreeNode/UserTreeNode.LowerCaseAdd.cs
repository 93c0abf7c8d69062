namespace workplace
{
    public partial class UserTreeNode
    {
        /// <summary>Lower-case spelling used by the workplace server (Manager.usertree); same as <see cref="Add"/>.</summary>
        public UserTreeNode add(UserTreeNode kid)
        {
            return Add(kid);
        }
    }
}
