namespace workplace.AccessControlCommon
{
    // Used by the user module's root and tenant administrator checks.
    public partial class UserGroup
    {
        /// <summary>The name of the user or group (<see cref="userGroupName"/>).</summary>
        public string GroupName
        {
            get { return userGroupName; }
            set { userGroupName = value; }
        }
    }
}
