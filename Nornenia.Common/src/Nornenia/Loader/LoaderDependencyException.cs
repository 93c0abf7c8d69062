using System;

namespace Nornenia.Loader
{
    /// <summary>
    /// Reports a missing loader dependency; catchable through its NorneniaException base.
    /// </summary>
    public class LoaderDependencyException : NorneniaException
    {
        public LoaderDependencyException() : base() { }

        public LoaderDependencyException(string message) : base(message) { }

        public LoaderDependencyException(string message, Exception inner) : base(message, inner) { }
    }
}
