namespace workplace.server.usermodule
{
    // Added for part 022 (NorneniaWCF.13.cs clears the cached user after changing it by id).
    public partial class Manager
    {
        /// <summary>Removes the cached entries of the user with this id (the name is looked up).</summary>
        public static void CacheClearUserInfo(int userId)
        {
            CacheClearUserInfo(userId, null);
        }
    }
}
