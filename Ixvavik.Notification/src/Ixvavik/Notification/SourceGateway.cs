namespace Ixvavik.Notification
{
    /// <summary>
    /// Columns of a notification source as GET_SOURCE returns them (the same row also holds the
    /// interval columns of <see cref="IntervalGateway"/>, so the names differ from those), and the
    /// names Factory.GetSource/CreateSource bind the values under.
    /// </summary>
    public static partial class SourceGateway
    {
        public const string COL_ID = "SOURCE_ID";
        public const string COL_NAME = "SOURCE_NAME";
        public const string COL_DESCRIPTION = "SOURCE_DESCRIPTION";
        public const string COL_PRIORITY = "PRIORITY";
    }
}
