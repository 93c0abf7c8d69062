/*
 * Constructors for a failed JSON-patch test: each passes the path and ErrorType.CheckFailed to the
 * base exception with a message builder over the expected and actual values, then keeps both
 * values; the second also carries an inner exception.
 */
using System;

namespace inPoint.Core.API.Shared
{
    public partial class CheckFailedException
    {
        /// <summary>A JSON-patch "test" on <paramref name="path"/> found another value than the operation's.</summary>
        public CheckFailedException(string path, object operationValue, object actualValue)
            : base(path, ErrorType.CheckFailed, details => BuildMessage(details, operationValue, actualValue), path)
        {
            // The message builder captures the parameters, not these fields, which are set only
            // after the base constructor has run.
            _operationValue = operationValue;
            _actualValue = actualValue;
        }

        public CheckFailedException(string path, object operationValue, object actualValue, Exception innerException)
            : base(path, ErrorType.CheckFailed, details => BuildMessage(details, operationValue, actualValue), path, innerException)
        {
            _operationValue = operationValue;
            _actualValue = actualValue;
        }
    }
}
