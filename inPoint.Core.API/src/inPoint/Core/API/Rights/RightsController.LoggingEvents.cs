namespace inPoint.Core.API.Rights
{
    public partial class RightsController
    {
        /// <summary>
        /// The event ids this controller logs and raises, grouped by HTTP verb (LoggingEvents.HTTP.Get / .Patch).
        /// They are members of the SDK's event enum: reading rights is an item read, setting them an item update.
        /// </summary>
        private static class LoggingEvents
        {
            internal static class HTTP
            {
                internal const inPoint.Core.SDK.Shared.LoggingEvents Get = inPoint.Core.SDK.Shared.LoggingEvents.GET_ITEM;
                internal const inPoint.Core.SDK.Shared.LoggingEvents Patch = inPoint.Core.SDK.Shared.LoggingEvents.UPDATE_ITEM;
            }
        }
    }
}
