namespace inPoint.Common
{
    public static partial class Constants
    {
        /// <summary>Product name passed to ItemUriUtil and fault building by the Unify service.</summary>
        public const string CN_UNIFY_PRODUCT = "Unify";

    }
}
