namespace Nornenia.HolidayCore.Adapter
{
    /// <summary>
    /// Description values of the holiday/retention adapter: ABLAGEFRIST is the filing (retention)
    /// deadline of a document; DocumentMove drops the old value when a new description comes along.
    /// </summary>
    public static partial class PropertyNames
    {
        public const string ABLAGEFRIST = "ABLAGEFRIST";
    }
}
