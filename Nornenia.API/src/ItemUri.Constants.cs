namespace Nornenia.API
{
    public partial class ItemURI
    {
        /// <summary>
        /// Scheme prefix of every item uri text ("nornenia-item://"), the default module plus "://".
        /// </summary>
        public const string DefaultSchema = "nornenia-item://";

        /// <summary>
        /// Empty name, passed where a parameter or method name is asked for but none applies.
        /// </summary>
        public const string EmptyParameter = "";
    }
}
