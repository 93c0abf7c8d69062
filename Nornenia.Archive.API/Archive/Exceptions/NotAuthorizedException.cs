using System;

namespace Nornenia.Archive.Exceptions
{
    /// <summary>
    /// The caller lacks the right for the operation. Derives from UnauthorizedAccessException so handlers
    /// that catch that also catch this.
    /// </summary>
    [Serializable]
    public partial class NotAuthorizedException : UnauthorizedAccessException
    {
        public NotAuthorizedException(string message)
            : base(message)
        {
        }
    }
}
