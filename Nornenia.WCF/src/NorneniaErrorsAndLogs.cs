using System;
using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>
    /// The error part of the process and repository responses (<c>_errors</c>): empty when the call
    /// succeeded, otherwise the message for the client and the fault code it is thrown with.
    /// </summary>
    [DataContract]
    public partial class NorneniaErrorsAndLogs
    {
        public NorneniaErrorsAndLogs()
        {
        }

        public NorneniaErrorsAndLogs(string informationText)
            : this(informationText, "0")
        {
        }

        public NorneniaErrorsAndLogs(string informationText, string exceptionCode)
        {
            InformationText = informationText;
            ExceptionCode = exceptionCode;
        }

        public NorneniaErrorsAndLogs(Exception ex)
            : this(ex == null ? null : ex.GetBaseException().Message, ex == null ? null : ex.GetBaseException().GetType().Name)
        {
        }

        [DataMember]
        public string InformationText { get; set; }

        [DataMember]
        public string ExceptionCode { get; set; }

        /// <summary>True when no error text is set.</summary>
        public bool IsEmpty => string.IsNullOrEmpty(InformationText);

        public override string ToString()
        {
            return IsEmpty ? string.Empty : InformationText;
        }
    }

    /// <summary>Helpers for the responses' error part.</summary>
    public static partial class NorneniaErrorsAndLogsExtensions
    {
        /// <summary>True for a missing or empty error part: the call succeeded.</summary>
        public static bool IsNullOrEmpty(this NorneniaErrorsAndLogs errors)
        {
            return errors == null || errors.IsEmpty;
        }
    }
}
