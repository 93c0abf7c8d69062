/*
 * A concrete file-level conversion result with no members of its own, only constructors that
 * mirror its abstract base.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Conversion.Service.Contract
{
    [DataContract]
    public class FileConversionResult : ConversionResult
    {
        /// <summary>
        /// The base parameterless constructor runs first and sets OK and an empty detail; these
        /// lines then overwrite both.
        /// </summary>
        public FileConversionResult(ConversionStatus status, string statusDetail)
        {
            Status = status;
            StatusDetail = statusDetail;
        }

        public FileConversionResult() : this(ConversionStatus.OK, string.Empty)
        {
        }

        public FileConversionResult(Exception ex) : this(ConversionStatus.Error, ex.Message)
        {
        }
    }
}
