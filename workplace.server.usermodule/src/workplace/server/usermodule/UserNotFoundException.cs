using System;
using System.Runtime.Serialization;

namespace workplace.server.usermodule
{
    /// <summary>
    /// Thrown when a user that must exist is not found (in the database or the directory).
    /// </summary>
    [Serializable]
    public class UserNotFoundException : Exception
    {
        public UserNotFoundException()
        {
        }

        public UserNotFoundException(string message)
            : base(message)
        {
        }

        public UserNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UserNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
