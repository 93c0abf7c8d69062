namespace Ixvavik.Notification
{
    /// <summary>
    /// Columns of a sending interval as GET_INTERVAL(S) and GET_SOURCE return them (named like the
    /// INTERVAL_ columns of the delivery rows read by Delivery.ReadDeliveries), and the names
    /// Factory binds interval values under.
    /// </summary>
    public static partial class IntervalGateway
    {
        public const string COL_ID = "INTERVAL_ID";
        public const string COL_NAME = "INTERVAL_NAME";
        public const string COL_DESCRIPTION = "INTERVAL_DESCRIPTION";
        public const string COL_SDAYS = "INTERVAL_DAYS";
        public const string COL_SHOURS = "INTERVAL_HOURS";
    }
}
