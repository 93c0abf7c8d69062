using System;

namespace Nornenia.Loader
{
    /// <summary>
    /// Reports denied access to loader log files; a NorneniaException catch also handles it.
    /// </summary>
    public class LoaderLogUnauthorizedAccessException : NorneniaException
    {
        public LoaderLogUnauthorizedAccessException() : base() { }

        public LoaderLogUnauthorizedAccessException(string message) : base(message) { }

        public LoaderLogUnauthorizedAccessException(string message, Exception inner) : base(message, inner) { }
    }
}
