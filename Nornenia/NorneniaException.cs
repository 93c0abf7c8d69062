using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia
{
    /// <summary>
    /// Base of the product's own exceptions, so one catch handles all of them.
    /// </summary>
    [Serializable]
    public partial class NorneniaException : Exception
    {
        public NorneniaException()
        {
        }

        public NorneniaException(string message)
            : base(message)
        {
        }

        public NorneniaException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Wraps another exception and keeps its message.
        /// </summary>
        public NorneniaException(Exception innerException)
            : base(innerException?.Message, innerException)
        {
        }

        /// <summary>
        /// An exception raised by <paramref name="source"/> with the values it worked on; the message
        /// names the source's type and lists the values, e.g. "HierarchyModule: 12, abc".
        /// </summary>
        public NorneniaException(object source, object[] args)
            : base(BuildMessage(source, args))
        {
            Args = args;
            if (source != null)
            {
                Source = source.GetType().FullName;
            }
        }

        protected NorneniaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The values given with <see cref="NorneniaException(object, object[])"/>; not serialized.
        /// </summary>
        [field: NonSerialized]
        public object[] Args { get; private set; }

        private static string BuildMessage(object source, object[] args)
        {
            string name = source == null ? "Nornenia" : source.GetType().Name;
            if (args == null || args.Length == 0)
            {
                return name;
            }
            return name + ": " + string.Join(", ", args.Select(a => a == null ? "null" : a.ToString()));
        }
    }
}
