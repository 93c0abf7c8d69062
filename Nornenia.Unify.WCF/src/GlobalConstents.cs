namespace Nornenia.Unify.WCF
{
    /// <summary>Cache lifetimes of UnifyWcf (GetUserDetailsByIdFromCacheOrDB).</summary>
    internal static class GlobalConstents
    {
        /// <summary>Minutes a user's or group's details stay in the memory cache.</summary>
        public const int MINUTES_UNTIL_USER_AND_GROUP_DETAILS_CACHE_EXPIRES = 10;
    }
}
