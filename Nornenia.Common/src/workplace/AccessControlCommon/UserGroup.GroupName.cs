namespace workplace.AccessControlCommon
{
    // Added for 028 (usermodule root and tenant administrator checks).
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
