namespace inPoint.Core.API.Shared
{
    /// <summary>
    /// Response headers that describe where an item lives (set by the folder existence checks).
    /// </summary>
    public static partial class ItemLinks
    {
        public const string ITEM_URI = ResponseHeaderParameterConstants.ResourceId;
        public const string PATH = "X-Path";
        public const string TARGET_PATH = "X-TargetPath";
    }
}
