/*
 * Abstract base for the conversion replies in this contract: a status, a detail text and a payload
 * byte array, all sent as data contract members.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Conversion.Service.Contract
{
    [DataContract]
    public abstract class ConversionResult
    {
        [DataMember]
        public ConversionStatus Status;
        [DataMember]
        public string StatusDetail;
        [DataMember]
        public byte[] Data;

        public ConversionResult(ConversionStatus status, string statusDetail)
        {
            Status = status;
            StatusDetail = statusDetail;
        }

        public ConversionResult() : this(ConversionStatus.OK, string.Empty)
        {
        }

        /// <summary>
        /// Uses the exception's message as the detail text, so ex must not be null.
        /// </summary>
        public ConversionResult(Exception ex) : this(ConversionStatus.Error, ex.Message)
        {
        }
    }
}
