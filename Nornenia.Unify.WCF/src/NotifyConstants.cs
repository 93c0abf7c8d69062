namespace Nornenia.Unify.WCF
{
    /// <summary>Cache settings of the modifier look-up in the document notifications (UnifyWcf.EnrichUserNames).</summary>
    internal static class NotifyConstants
    {
        /// <summary>Prefix of the cache key of a user looked up by the modifier name of a mail document.</summary>
        public const string MailExtension = "UnifyWcf.MailModifier:";

        /// <summary>How long a looked-up user stays in the cache.</summary>
        public const int MinutesToCacheUser = 10;
    }
}
