using System;
using System.Runtime.Serialization;

namespace Nornenia.Loader
{
    /// <summary>
    /// Reports a repository that is not (yet) in a repository list; catchable as NorneniaException.
    /// </summary>
    [Serializable]
    public partial class RepositoryNotFoundException : NorneniaException
    {
        public RepositoryNotFoundException() : base() { }

        public RepositoryNotFoundException(string message) : base(message) { }

        public RepositoryNotFoundException(string message, Exception inner) : base(message, inner) { }

        protected RepositoryNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
