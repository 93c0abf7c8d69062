using inPoint.Core.SDK.Shared;

namespace inPoint.Core.API
{
    /// <summary>Options of one validation run: the event that failures are reported under.</summary>
    public partial class ItemValidationOptions
    {
        public LoggingEvents FailEvent { get; set; } = LoggingEvents.ERROR_VALIDATION;
    }
}
