using System;
using System.Runtime.Serialization;

namespace workplace.server.usermodule
{
    /// <summary>
    /// Thrown when a tenant that must exist is not found (in the database or the directory).
    /// </summary>
    [Serializable]
    public class TenantNotFoundException : Exception
    {
        public TenantNotFoundException()
        {
        }

        public TenantNotFoundException(string message)
            : base(message)
        {
        }

        public TenantNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected TenantNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
