/*
 * Builds exceptions that describe failures while applying JSON Patch operations, each carrying the
 * operation path and an ErrorType category. Public static factories pick a message template for
 * each category and pass it as a builder function through private CreateLoadPatchError overloads.
 * These overloads read the path from either a JsonPatch Operation or an OperationInfo and choose
 * the constructor with or without an inner exception. The constructor runs the builder on the
 * details text to form Exception.Message and keeps both for derived types. CheckFailedException
 * adds the expected and actual values of a failed check and formats them for its message.
 */
using inPoint.Utils;

using Microsoft.AspNetCore.JsonPatch.Operations;

using System;

namespace inPoint.Core.API.Shared {
    public class ObjectAdapterException : Exception {
        protected Func<string, string> _messageBuilder;
        protected string _detailsMessage;

        /// <summary>
        /// The builder is invoked inside the base-constructor call, so it cannot rely on this
        /// instance's fields; Path and Type are assigned only afterwards.
        /// </summary>
        protected ObjectAdapterException(string path, ErrorType type, Func<string, string> messageBuilder,
            string detailsMessage)
            : base(messageBuilder(detailsMessage)) {
            Path = path;
            Type = type;
            _messageBuilder = messageBuilder;
            _detailsMessage = detailsMessage;
        }

        protected ObjectAdapterException(string path, ErrorType type, Func<string, string> messageBuilder,
            string detailsMessage, Exception innerException)
            : base(messageBuilder(detailsMessage), innerException) {
            Path = path;
            Type = type;
            _messageBuilder = messageBuilder;
            _detailsMessage = detailsMessage;
        }

        public string Path { get; }

        public ErrorType Type { get; }

        /// <summary>
        /// A null innerException selects the constructor without one; otherwise the inner exception
        /// is passed through to Exception.
        /// </summary>
        private static ObjectAdapterException CreateLoadPatchError(string path, ErrorType type,
            Func<string, string> messageBuilder,
            string detailsMessage, Exception innerException) =>
            innerException == null
                ? new ObjectAdapterException(path, type, messageBuilder, detailsMessage)
                : new ObjectAdapterException(path, type, messageBuilder, detailsMessage, innerException);

        private static ObjectAdapterException CreateLoadPatchError(Operation operation,
            ErrorType type,
            Func<string, string> messageBuilder, string detailsMessage, Exception innerException = null) =>
            ObjectAdapterException.CreateLoadPatchError(operation.path, type, messageBuilder, detailsMessage,
                innerException);

        /// <summary>
        /// Uses OperationInfo.Path, which OperationInfo normalizes to begin with a slash, whereas
        /// the overload above takes the path of a JsonPatch Operation as it stands.
        /// </summary>
        private static ObjectAdapterException CreateLoadPatchError(OperationInfo operation,
            ErrorType type,
            Func<string, string> messageBuilder, string detailsMessage, Exception innerException = null) =>
            ObjectAdapterException.CreateLoadPatchError(operation.Path, type, messageBuilder, detailsMessage,
                innerException);

        public static ObjectAdapterException CreatePathIsInvalid(Operation operation, string message = null,
            Exception innerException = null) => CreateLoadPatchError(operation, ErrorType.InvalidPath, detailsMessage => {
                // Details are appended after the fixed sentence only when non-empty; a null or
                // empty message yields the sentence alone.
                if (!string.IsNullOrEmpty(detailsMessage)) {
                    return $"Argument \"path\" [{operation.op.FormatValue()}] for operation \"{operation.path.FormatValue()}\" is invalid. {detailsMessage}";
                } else {
                    return $"Argument \"path\" [{operation.op.FormatValue()}] for operation \"{operation.path.FormatValue()}\" is invalid.";
                }
            }, message, innerException);

        public static ObjectAdapterException CreatePathIsInvalid(OperationInfo operation, string message = null,
            Exception innerException = null) => CreateLoadPatchError(operation, ErrorType.InvalidPath, detailsMessage => {
                if (!string.IsNullOrEmpty(detailsMessage)) {
                    return $"Argument \"path\" [{operation.Op.FormatValue()}] for operation \"{operation.Path.FormatValue()}\" is invalid. {detailsMessage}";
                } else {
                    return $"Argument \"path\" [{operation.Op.FormatValue()}] for operation \"{operation.Path.FormatValue()}\" is invalid.";
                }
            }, message, innerException);

        /// <summary>
        /// Same template logic as CreatePathIsInvalid, but the sentence begins with "Data for" and
        /// the category is InvalidData.
        /// </summary>
        public static ObjectAdapterException CreateInvalidData(Operation operation, string message = null,
            Exception innerException = null) => CreateLoadPatchError(operation, ErrorType.InvalidData, detailsMessage => {
                if (!string.IsNullOrEmpty(detailsMessage)) {
                    return $"Data for argument \"path\" [{operation.op.FormatValue()}] for operation \"{operation.path.FormatValue()}\" is invalid. {detailsMessage}";
                } else {
                    return $"Data for argument \"path\" [{operation.op.FormatValue()}] for operation \"{operation.path.FormatValue()}\" is invalid.";
                }
            }, message, innerException);

        public static ObjectAdapterException CreateInvalidData(OperationInfo operation, string message = null,
            Exception innerException = null) => CreateLoadPatchError(operation, ErrorType.InvalidData, detailsMessage => {
                if (!string.IsNullOrEmpty(detailsMessage)) {
                    return $"Data for argument \"path\" [{operation.Op.FormatValue()}] for operation \"{operation.Path.FormatValue()}\" is invalid. {detailsMessage}";
                } else {
                    return $"Data for argument \"path\" [{operation.Op.FormatValue()}] for operation \"{operation.Path.FormatValue()}\" is invalid.";
                }
            }, message, innerException);

        /// <summary>
        /// The builder ignores its argument and returns message verbatim, so the exception message
        /// equals message and _detailsMessage stays null.
        /// </summary>
        public static ObjectAdapterException CreateOther(string path, string message,
            Exception innerException = null) => CreateLoadPatchError(path, ErrorType.Other, _ => message,
                null, innerException);

        public enum ErrorType {
            InvalidPath,
            InvalidData,
            CheckFailed,
            AccessFailed,
            Other
        }
    }

    public partial class CheckFailedException : ObjectAdapterException {
        private readonly object _operationValue;
        private readonly object _actualValue;

        public object OperationValue => _operationValue;
        public object ActualValue => _actualValue;

        /// <summary>
        /// Produces text such as Check operation for X is failed. Operation value is "...", actual
        /// value is "...", where each value is formatted against the other value's type.
        /// </summary>
        private static string BuildMessage(string detailsMessage, object operationValue, object actualValue) =>
            $"Check operation for {detailsMessage} is failed. Operation value is \"{ConvertValueToString(operationValue, actualValue)}\", actual value is \"{ConvertValueToString(actualValue, operationValue)}\".";

        /// <summary>
        /// Appends the runtime type name in brackets only when the two values' types differ, e.g.
        /// operation value 5 against actual value "5" gives the formatted 5 followed by
        /// [System.Int32], while two ints show no type.
        /// </summary>
        private static string ConvertValueToString(object value, object typeValue) {
            var valueType = value?.GetType();
            var typeValueType = typeValue?.GetType();
            // A null value is formatted directly, with no type suffix, even if the other value is
            // non-null.
            if (value == null)
                return value.FormatValue();
            if (Equals(valueType, typeValueType)) return value.FormatValue();

            return $"{value.FormatValue()} [{value.GetType()}]";
        }
    }
}
