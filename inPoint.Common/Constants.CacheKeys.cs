namespace inPoint.Common
{
    // UnifyWcf: cache-key prefixes of the user and
    // group look-ups, followed by the id.
    public static partial class Constants
    {
        public const string CACHEKEY_USERDETAILSBYID = "UnifyWcf.UserDetailsById:";
        public const string CACHEKEY_GROUPSBYID = "UnifyWcf.GroupById:";
    }
}
