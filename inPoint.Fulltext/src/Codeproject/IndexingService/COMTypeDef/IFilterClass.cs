namespace Codeproject.IndexingService.COMTypeDef
{
    /// <summary>
    /// Base of the IFilter wrappers: the COM filter object and the temporary copy of the file it
    /// reads (deleted when the wrapper is disposed).
    /// </summary>
    abstract class IFilterClass
    {
        public abstract string TmpFilePath { get; set; }
        public abstract object InternalObj { get; set; }
    }
}
