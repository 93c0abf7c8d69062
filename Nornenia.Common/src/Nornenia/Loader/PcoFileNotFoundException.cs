using System;

namespace Nornenia.Loader
{
    /// <summary>
    /// Reports a missing source file; catchable through its NorneniaException base.
    /// </summary>
    public class PcoFileNotFoundException : NorneniaException
    {
        public PcoFileNotFoundException() : base() { }

        public PcoFileNotFoundException(string message) : base(message) { }

        public PcoFileNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
