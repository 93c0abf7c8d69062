using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Fault detail of the inPoint/Unify services: status, message, the exception text and a
    /// free info text (the calling method, or a recovery type such as
    /// <see cref="AddTreeItemCaptionRecoveryType"/> that tells the caller how to recover).
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class inPointFault
    {
        /// <summary>
        /// Recovery type: the item could not be added under its caption (e.g. the name is taken);
        /// the caller may retry with another caption.
        /// </summary>
        public const string AddTreeItemCaptionRecoveryType = "AddTreeItemCaption";

        [DataMember]
        public inPointStatus ErrorCode { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>Text of the exception behind the fault; empty when there is none.</summary>
        [DataMember]
        public string ExceptionMessage { get; set; }

        /// <summary>Calling method or recovery type.</summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Info { get; set; }

        public override string ToString()
        {
            return string.Format("inPointFault: ErrorCode='{0}', ErrorMessage='{1}', ExceptionMessage='{2}', Info='{3}'",
                ErrorCode, ErrorMessage, ExceptionMessage, Info);
        }

        /// <summary>
        /// A fault with the given status and message and an empty ExceptionMessage; the fault
        /// reason is the message.
        /// </summary>
        public static FaultException<inPointFault> CreateFault(inPointStatus errorCode, string errorMessage, [CallerMemberName] string info = "")
        {
            return CreateFaultExMessage(errorCode, errorMessage, string.Empty, info);
        }

        public static FaultException<inPointFault> CreateFaultExMessage(inPointStatus errorCode, string errorMessage, string exceptionMessage, [CallerMemberName] string info = "")
        {
            var fault = new inPointFault
            {
                ErrorCode = errorCode,
                ErrorMessage = errorMessage,
                ExceptionMessage = exceptionMessage ?? string.Empty,
                Info = info,
            };
            return new FaultException<inPointFault>(fault, new FaultReason(errorMessage ?? errorCode.ToString()));
        }
    }
}
