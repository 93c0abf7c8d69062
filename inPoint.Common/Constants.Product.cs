namespace inPoint.Common
{
    // Added for the callers in part 014 (UnifyWcf_archiveServices-API_.cs; helper unify4).
    public static partial class Constants
    {
        /// <summary>Product name passed to ItemUriUtil and fault building by the Unify service.</summary>
        public const string CN_UNIFY_PRODUCT = "Unify";

    }
}
