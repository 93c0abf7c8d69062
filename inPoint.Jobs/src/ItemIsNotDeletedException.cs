/*
 * Serializable exception type with the usual constructors for an optional message, an inner cause,
 * and rebuilding from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace inPoint.Jobs
{
    [Serializable]
    public class ItemIsNotDeletedException : Exception
    {
        public ItemIsNotDeletedException() { }
        public ItemIsNotDeletedException(string message) : base(message) { }
        public ItemIsNotDeletedException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Called by runtime serialization to rebuild the exception, passing the stored data to the
        /// base class.
        /// </summary>
        protected ItemIsNotDeletedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
