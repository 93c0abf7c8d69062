using System.Collections.Generic;
using System.ServiceModel;

namespace Nornenia.Conversion.Service.Contract
{
    [ServiceContract]
    public interface IServiceContract
    {
        /// <summary>
        /// Liveness check only; clients can call it before sending content.
        /// </summary>
        [OperationContract]
        bool Ping();

        /// <summary>
        /// Combined source-to-target formats the service accepts; call before ConvertRawFile to
        /// avoid NotConvertable.
        /// </summary>
        [OperationContract]
        Dictionary<string, List<string>> SupportedConversions();

        /// <param name="noWait">If set to true, the method will return with the job id right after 
        /// the conversion job has started.</param>
        [OperationContract]
        FileConversionJobResult ConvertRawFile(string from, string to, byte[] content, byte[] annotations,
            bool noWait = false, string jobName = null);

        /// <summary>
        /// Reads the stored item named by itemUri instead of taking content from the caller;
        /// optionalConId picks a version.
        /// </summary>
        [OperationContract]
        FileConversionResult ConvertArchivedFile(string to, string itemUri, string optionalConId);

        /// <summary>
        /// Synchronous; showAnnotations decides whether annotations appear in the PDF.
        /// </summary>
        [OperationContract]
        FileConversionResult ConvertArchivedFileToPDF(string itemUri, string optionalConId, bool showAnnotations);

        /// <summary>
        /// Job form of ConvertArchivedFileToPDF; poll JobStatus with the returned JobId.
        /// </summary>
        [OperationContract]
        FileConversionJobResult JobConvertArchivedFileToPDF(string itemUri, string optionalConId, bool showAnnotations);

        /// <summary>
        /// Gets the status of a job identified by jobId.
        /// </summary>
        /// <param name="jobId">The jobId to check.</param>
        /// <param name="cleanUp">If set to true, any underlying temporary files, belonging to the job, will be deleted.</param>
        /// <param name="returnContent">If set to true, the converted/processed content will be returned if the status
        /// indicates the job is finished. The result will be cached inside the server for a while.</param>
        /// <returns>A FileConversionJobResult, its Status field indicates if the job's processing has finished (OK).</returns>
        [OperationContract]
        FileConversionJobResult JobStatus(string jobId, bool cleanUp, bool returnContent);

        /// <summary>
        /// Removes the job and its stored results; the JobId is no longer usable afterwards.
        /// </summary>
        [OperationContract]
        void JobDelete(string jobId);

        /// <summary>
        /// Stops a running job; call JobDelete as well to remove what remains of it.
        /// </summary>
        [OperationContract]
        void JobCancel(string jobId);

        /// <summary>
        /// Convenience method. Makes sure that a PDF version of the given 
        /// content exists in the repository. If the given content is not a PDF
        /// this method basically runs a Job "Office to PDF".
        /// </summary>
        [OperationContract]
        FileConversionResult EnsurePdfExists(string itemUri, string optionalConId);

        /// <summary>
        /// Convenience method. Gets a thumbnail of the content's first page/column/screen.
        /// </summary>
        /// <param name="itemUri">The content's URI.</param>
        /// <param name="optionalConId">If the item is a version of an ImageNow document, the IN content id can be specified
        /// optionally to create a thumbnail of a certain version. Otherwise latest/current version will be used.</param>
        [OperationContract]
        [System.Obsolete("This wrongly returns PNG, use GetDocumentJpgThumbnail instead!")]
        PageConversionResult GetContentThumbnail(string itemUri, string optionalConId);

        /// <summary>
        /// Convenience method. Gets a thumbnail of the content's first page/column/screen.
        /// </summary>
        /// <param name="itemUri">The content's URI.</param>
        [OperationContract]
        PageConversionResult GetDocumentJpgThumbnail(string itemUri);

        /// <summary>
        /// Renders one page of a stored item; includeTextInfo and highlightText fill the text box
        /// arrays.
        /// </summary>
        [OperationContract]
        [System.Obsolete("Replaced by ConvertArchivedFileToPDF")]
        PageConversionResult ConvertPageToPng(string itemUri, string optionalConId, int page,
            bool includeTextInfo, bool burnAnnotations, string[] highlightText);
    }
}
