using System;

namespace Nornenia.Loader
{
    /// <summary>
    /// Reports a missing archive; a NorneniaException catch also handles it.
    /// </summary>
    public class ArchiveNotFoundException : NorneniaException
    {
        public ArchiveNotFoundException() : base() { }

        public ArchiveNotFoundException(string message) : base(message) { }

        public ArchiveNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
