using System;

namespace Nornenia.Loader
{
    /// <summary>
    /// Reports an invalid loader argument; catchable through its NorneniaException base.
    /// </summary>
    public class InvalidLoaderArgumentException : NorneniaException
    {
        public InvalidLoaderArgumentException() : base() { }

        public InvalidLoaderArgumentException(string message) : base(message) { }

        public InvalidLoaderArgumentException(string message, Exception inner) : base(message, inner) { }
    }
}
