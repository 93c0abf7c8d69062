using System;

namespace Nornenia.Loader
{
    /// <summary>
    /// Reports denied access to loader configuration; a NorneniaException catch also handles it.
    /// </summary>
    public class LoaderConfigUnauthorizedAccessException : NorneniaException
    {
        public LoaderConfigUnauthorizedAccessException() : base() { }

        public LoaderConfigUnauthorizedAccessException(string message) : base(message) { }

        public LoaderConfigUnauthorizedAccessException(string message, Exception inner) : base(message, inner) { }
    }
}
