/*
 * A file conversion result that also names its job, so callers can start a conversion and later
 * poll, delete or cancel it by JobId.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Conversion.Service.Contract
{
    [DataContract]
    public class FileConversionJobResult: FileConversionResult
    {
        [DataMember]
        public string JobId { get; set; }

        [DataMember]
        public string JobName { get; set; }

        /// <summary>
        /// Left out of the contract, so it never crosses the wire and reads false after
        /// deserialization.
        /// </summary>
        [IgnoreDataMember]
        public bool AlreadyDownloaded { get; set; }

        public FileConversionJobResult(ConversionStatus status, string statusDetail, string jobId = null, string jobName = null)
        {
            Status = status;
            StatusDetail = statusDetail;
            JobId = jobId;
            JobName = jobName;
        }

        /// <summary>
        /// Copies the status, the detail and the Data array reference, so both results share one
        /// array; JobId and JobName stay null.
        /// </summary>
        public FileConversionJobResult(FileConversionResult result)
        {
            Status = result.Status;
            StatusDetail = result.StatusDetail;
            Data = result.Data;
        }

        public FileConversionJobResult() : this(ConversionStatus.OK, string.Empty) {}

        public FileConversionJobResult(Exception ex) : this(ConversionStatus.Error, ex.Message) {}
    }
}
