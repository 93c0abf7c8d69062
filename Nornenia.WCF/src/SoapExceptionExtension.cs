/*
 * Turns exceptions into forms for SOAP callers: a typed fault carrying a status, a plain
 * exception, or an XML chain of causes.
 */
using Nornenia.Archive.Common;
using Nornenia.Archive.Exceptions;
using Nornenia.Unify.Common;
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Xml;

namespace Nornenia.WCF
{
    public static class SoapExceptionExtension
    {
        /// <summary>
        /// Appends Message, StackTrace and Source text nodes to the fault, then for an inner
        /// exception adds an InnerException element and recurses into it, so each level of the
        /// chain nests one element deeper.
        /// </summary>
        private static void BuildCause(XmlNode fault, Exception cause)
        {
            var exMessage = fault.OwnerDocument.CreateNode(XmlNodeType.Text, "Message", NorneniaWCF.Wcf_namespace);
            exMessage.Value = cause.Message;

            var exStacktrace = fault.OwnerDocument.CreateNode(XmlNodeType.Text, nameof(Exception.StackTrace), NorneniaWCF.Wcf_namespace);
            exStacktrace.Value = cause.StackTrace;

            var exSource = fault.OwnerDocument.CreateNode(XmlNodeType.Text, nameof(Exception.Source), NorneniaWCF.Wcf_namespace);
            exSource.Value = cause.Source;

            fault.AppendChild(exMessage);
            fault.AppendChild(exStacktrace);
            var parent = fault.AppendChild(exSource);

            if (cause.InnerException != null)
            {
                var innerEx = fault.OwnerDocument.CreateNode(XmlNodeType.Element, "InnerException", NorneniaWCF.Wcf_namespace);
                fault.AppendChild(innerEx);
                BuildCause(innerEx, cause.InnerException);
            }
        }

        /// <summary>
        /// CallerMemberName fills methodName with the caller's name when it is omitted. The checks
        /// run in order: not-authorized, then any ArgumentException, then an existing fault, which
        /// is returned unchanged to keep its status; anything else becomes a generic fault.
        /// </summary>
        public static FaultException<inPointFault> ToFaultException(this Exception ex, [CallerMemberName] string methodName = "")
        {
            if (ex is Nornenia.Archive.Exceptions.NotAuthorizedException authEx)
            {
                return inPointFault.CreateFault(inPointStatus.e_Unauthorized, authEx.Message, methodName);
            }
            if (ex is ArgumentException argEx)
            {
                return inPointFault.CreateFault(inPointStatus.e_InvalidParameter, argEx.Message, methodName);
            }
            if (ex is FaultException<inPointFault> faultEx)
            {
                return faultEx;
            }
            return inPointFault.CreateFault(inPointStatus.e_Generic, ex.Message, methodName);
        }

        /// <summary>
        /// Keeps only the message and inner exception; the exception's own type and stack trace are
        /// not carried over.
        /// </summary>
        public static Exception ToSoapException(this Exception ex)
        {
            return new Exception(ex.Message, ex.InnerException);
        }
    }
}
