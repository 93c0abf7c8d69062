using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Exception of the inPoint/Nornenia services: a message plus an <see cref="inPointStatus"/>
    /// (ErrorCode), an optional detail text and the name of the method that raised it.
    /// </summary>
    [Serializable]
    public partial class inPointException : Exception
    {
        /// <summary>
        /// A plain error: ErrorCode is <see cref="inPointStatus.Error"/>.
        /// </summary>
        public inPointException(string message)
            : this(inPointStatus.Error, message, null, null, null)
        {
        }

        public inPointException(inPointStatus status, string message, [CallerMemberName] string methodName = "")
            : this(status, message, null, null, methodName)
        {
        }

        /// <summary>
        /// Full form; detail defaults to the inner exception's message when not given.
        /// </summary>
        public inPointException(inPointStatus status, string message, string detail, Exception innerException, [CallerMemberName] string methodName = "")
            : base(message, innerException)
        {
            this.ErrorCode = status;
            this.Detail = detail ?? innerException?.Message;
            this.MethodName = methodName;
        }

        protected inPointException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.ErrorCode = (inPointStatus)info.GetInt32(nameof(ErrorCode));
            this.Detail = info.GetString(nameof(Detail));
            this.MethodName = info.GetString(nameof(MethodName));
        }

        public inPointStatus ErrorCode { get; private set; }

        /// <summary>Same as <see cref="ErrorCode"/>.</summary>
        public inPointStatus Status
        {
            get { return ErrorCode; }
        }

        public string Detail { get; private set; }

        public string MethodName { get; private set; }

        /// <summary>
        /// The service fault for this exception: its status, the given message (or the exception's
        /// own message), the detail as exception text and the method name as info.
        /// </summary>
        public FaultException<inPointFault> CreateFault(string message = null)
        {
            return inPointFault.CreateFaultExMessage(ErrorCode, string.IsNullOrEmpty(message) ? Message : message,
                Detail ?? string.Empty, MethodName);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ErrorCode), (int)ErrorCode);
            info.AddValue(nameof(Detail), Detail);
            info.AddValue(nameof(MethodName), MethodName);
        }

        public override string ToString()
        {
            return $"{ErrorCode}: {Message}" + (string.IsNullOrEmpty(MethodName) ? "" : $" ({MethodName})")
                + (string.IsNullOrEmpty(Detail) ? "" : $" - {Detail}") + Environment.NewLine + base.ToString();
        }
    }
}
