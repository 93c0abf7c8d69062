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
        InProgress = Processing,
        // Spellings used by NorneniaWCF.DocumentOperations (RetrieveAsPdfEx / DocumentEnsurePdf).
        Done = OK,
        Pending = Processing,
        // The converter has no conversion for this kind of file (e.g. unoconv not installed); NorneniaWCF answers null instead of failing.
        NotAvailable = 5
    }
}
