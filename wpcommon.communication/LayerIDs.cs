namespace wpcommon.communication
{
    /// <summary>
    /// Origin ids of the client layers that send messages through the module chain
    /// (Message.Origin in Nornenia.Common). The result box keeps a search result as the session's current
    /// result only when it comes from one of these layers.
    /// </summary>
    public static partial class LayerIDs
    {
        public const string UIToolkit = "UIToolkit";
        public const string Expert = "Expert";
    }
}
