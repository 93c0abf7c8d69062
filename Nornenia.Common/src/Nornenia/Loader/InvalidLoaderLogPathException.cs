using System;

namespace Nornenia.Loader
{
    /// <summary>
    /// Reports a bad loader log path; catch blocks for NorneniaException also catch it.
    /// </summary>
    public class InvalidLoaderLogPathException : NorneniaException
    {
        public InvalidLoaderLogPathException() : base() { }

        public InvalidLoaderLogPathException(string message) : base(message) { }

        public InvalidLoaderLogPathException(string message, Exception inner) : base(message, inner) { }
    }
}
