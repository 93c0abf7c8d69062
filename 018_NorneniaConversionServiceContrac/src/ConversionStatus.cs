namespace Nornenia.Conversion.Service.Contract
{
    /// <summary>
    /// Error is zero, so a default-initialized status reads as Error, not OK.
    /// </summary>
    public enum ConversionStatus
    {
        Error,
        Processing,
        OK,
        NotFound,
        NotConvertable,
        // Other spellings the callers use for the same states.
        Success = OK,
        InProgress = Processing
    }
}
