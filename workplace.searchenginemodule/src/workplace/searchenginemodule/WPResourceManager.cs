namespace workplace.searchenginemodule
{
    /// <summary>
    /// Message texts of the search services (Services).
    /// </summary>
    public static partial class WPResourceManager
    {
        /// <summary>{0}: the item URI.</summary>
        public const string ObjectPositionNotAvailable = "The position of the object '{0}' is not available.";
    }
}
