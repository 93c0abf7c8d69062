using System;

namespace Nornenia.Loader
{
    /// <summary>
    /// Reports an archive unit that already exists; catchable as NorneniaException.
    /// </summary>
    public class ArchiveUnitAlreadyExistsException : NorneniaException
    {
        public ArchiveUnitAlreadyExistsException() : base() { }

        public ArchiveUnitAlreadyExistsException(string message) : base(message) { }

        public ArchiveUnitAlreadyExistsException(string message, Exception inner) : base(message, inner) { }
    }
}
