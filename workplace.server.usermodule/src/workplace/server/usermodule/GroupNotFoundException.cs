using System;
using System.Runtime.Serialization;

namespace workplace.server.usermodule
{
    /// <summary>
    /// Thrown when a group that must exist is not found (in the database or the directory).
    /// </summary>
    [Serializable]
    public class GroupNotFoundException : Exception
    {
        public GroupNotFoundException()
        {
        }

        public GroupNotFoundException(string message)
            : base(message)
        {
        }

        public GroupNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected GroupNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
