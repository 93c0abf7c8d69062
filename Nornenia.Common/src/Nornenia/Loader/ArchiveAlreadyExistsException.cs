using System;

namespace Nornenia.Loader
{
    /// <summary>
    /// Reports an archive that already exists; catchable through its NorneniaException base.
    /// </summary>
    public class ArchiveAlreadyExistsException : NorneniaException
    {
        public ArchiveAlreadyExistsException() : base() { }

        public ArchiveAlreadyExistsException(string message) : base(message) { }

        public ArchiveAlreadyExistsException(string message, Exception inner) : base(message, inner) { }
    }
}
